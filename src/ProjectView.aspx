<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TProjectView" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<html><head><title>Project</title></head>
<body>
<form id="fmProjectView" method="post" runat="server">
<h3>Project</h3>
<table id="tbData" runat="server">
<tr><td>Name</td><td><asp:Label id="lbName" runat="server" /></td></tr>
<tr><td>Description</td><td><asp:Label id="lbDescription" runat="server" /></td></tr>
<tr><td>Created on</td><td><asp:Label id="lbCreationDate" runat="server" /> by <asp:Label id="lbCreationUserID" runat="server" /></td></tr>
</table>
<table id="tbUsers" runat="server"><tr><td>Users by right<iewc:TreeView id="tvSelectedUsers" runat="server" /></td></tr></table>
<asp:Button id="btEdit" runat="server" Text="Edit" /> <asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
