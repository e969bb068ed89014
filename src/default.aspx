<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TDefault" %>
<html><head><title>Log in</title></head>
<body>
<form id="fmLogin" method="post" runat="server">
<h2><asp:Label id="lbWelcome" runat="server">Welcome</asp:Label></h2>
<table>
<tr><td>User ID</td><td><asp:TextBox id="edUserID" runat="server" /></td></tr>
<tr><td>Password</td><td><asp:TextBox id="edPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Button id="btLogin" runat="server" Text="Login" /></td></tr>
</table>
<asp:Label id="lbError" runat="server" ForeColor="Red" />
</form>
</body></html>
