<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.UserView" %>
<html><head><title>User</title></head>
<body>
<form id="fmUserView" method="post" runat="server">
<h3>User</h3>
<table id="tbData" runat="server">
<tr><td>User ID</td><td><asp:Label id="lbUserID" runat="server" /></td></tr>
<tr><td>Name</td><td><asp:Label id="lbName" runat="server" /></td></tr>
<tr><td>E-mail</td><td><asp:Label id="lbEmail" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chAdministrator" runat="server" Text="Administrator" Enabled="false" /></td></tr>
<tr><td><asp:Label id="lbNotify" runat="server" Text="E-mail when" /></td><td><asp:CheckBoxList id="clNotify" runat="server" Enabled="false"><asp:ListItem>Added to a project</asp:ListItem><asp:ListItem>Right changed in a project</asp:ListItem><asp:ListItem>Removed from a project</asp:ListItem><asp:ListItem>Own job closed</asp:ListItem><asp:ListItem>Job assigned</asp:ListItem><asp:ListItem>Job assignment removed</asp:ListItem></asp:CheckBoxList></td></tr>
</table>
<table id="tbError" runat="server"><tr><td>The user does not exist.</td></tr></table>
<asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
