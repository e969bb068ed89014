<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TUserPopup" %>
<html><head><title>User</title></head>
<body>
<form id="fmUserPopup" method="post" runat="server">
<table id="tbData" runat="server">
<tr><td>User ID</td><td><asp:Label id="lbUserID" runat="server" /></td></tr>
<tr><td>Name</td><td><asp:Label id="lbName" runat="server" /></td></tr>
<tr><td>E-mail</td><td><asp:Label id="lbEmail" runat="server" /></td></tr>
<tr><td>Administrator</td><td><asp:CheckBox id="chAdministrator" runat="server" Enabled="false" /></td></tr>
</table>
<table id="tbError" runat="server"><tr><td>The user does not exist.</td></tr></table>
<input type="button" id="btClose" runat="server" value="Close" onclick="window.close()">
</form>
</body></html>
