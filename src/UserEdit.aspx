<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TUserEdit" %>
<html><head><title>User</title></head>
<body>
<form id="fmUserEdit" method="post" runat="server">
<h3>User</h3>
<asp:ValidationSummary id="vsError" runat="server" />
<asp:Label id="lbError" runat="server" ForeColor="Red" Visible="false" Text="The user ID already exists" />
<table>
<tr><td>User ID</td><td><asp:Label id="lbUserID" runat="server" /><asp:TextBox id="edUserID" runat="server" /><asp:RequiredFieldValidator id="fvUserID" runat="server" ControlToValidate="edUserID" ErrorMessage="The user ID is required" Display="None" /></td></tr>
<tr><td>Name</td><td><asp:TextBox id="edName" runat="server" /><asp:RequiredFieldValidator id="fvName" runat="server" ControlToValidate="edName" ErrorMessage="The name is required" Display="None" /></td></tr>
<tr><td>Password</td><td><asp:TextBox id="edPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td>Confirm password</td><td><asp:TextBox id="edConfirmPassword" runat="server" TextMode="Password" /><asp:CompareValidator id="coPassword" runat="server" ControlToValidate="edPassword" ControlToCompare="edConfirmPassword" ErrorMessage="The two passwords differ" Display="None" /></td></tr>
<tr><td>E-mail</td><td><asp:TextBox id="edEmail" runat="server" /><asp:RegularExpressionValidator id="evEmail" runat="server" ControlToValidate="edEmail" ValidationExpression="[^@\s]+@[^@\s]+\.[^@\s]+" ErrorMessage="The e-mail address is not valid" Display="None" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chAdministrator" runat="server" Text="Administrator" /></td></tr>
<tr><td><asp:Label id="lbNotify" runat="server" Text="Send me an e-mail when" /></td><td><asp:CheckBoxList id="clNotify" runat="server"><asp:ListItem>Added to a project</asp:ListItem><asp:ListItem>Right changed in a project</asp:ListItem><asp:ListItem>Removed from a project</asp:ListItem><asp:ListItem>Own job closed</asp:ListItem><asp:ListItem>Job assigned</asp:ListItem><asp:ListItem>Job assignment removed</asp:ListItem></asp:CheckBoxList></td></tr>
</table>
<asp:Button id="btSave" runat="server" Text="Save" /> <asp:Button id="btDelete" runat="server" Text="Delete" CausesValidation="false" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
