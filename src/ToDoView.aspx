<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TToDoView" %>
<html><head><title>To-do</title></head>
<body>
<form id="fmToDoView" method="post" runat="server">
<h3>To-do</h3>
<table>
<tr><td>Project</td><td><asp:Label id="lbProject" runat="server" /></td></tr>
<tr><td>Area</td><td><asp:Label id="lbArea" runat="server" /></td></tr>
<tr><td>Title</td><td><asp:Label id="lbTitle" runat="server" /></td></tr>
<tr><td>Description</td><td><asp:Label id="lbDescription" runat="server" /></td></tr>
<tr><td>Created on</td><td><asp:Label id="lbCreatedOn" runat="server" /></td></tr>
<tr><td>Closed on</td><td><asp:Label id="lbClosedOn" runat="server" /></td></tr>
</table>
<asp:Button id="btEdit" runat="server" Text="Edit" /> <asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
