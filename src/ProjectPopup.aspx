<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TProjectPopup" %>
<html><head><title>Project</title></head>
<body>
<form id="fmProjectPopup" method="post" runat="server">
<table>
<tr><td>Name</td><td><asp:Label id="lbName" runat="server" /></td></tr>
<tr><td>Description</td><td><asp:Label id="lbDescription" runat="server" /></td></tr>
<tr><td>Created on</td><td><asp:Label id="lbCreationDate" runat="server" /></td></tr>
</table>
<input type="button" value="Close" onclick="window.close()">
</form>
</body></html>
