<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TErrorView" %>
<html><head><title>Error</title></head>
<body>
<form id="fmErrorView" method="post" runat="server">
<h3>Error <asp:Label id="lbErrorID" runat="server" /></h3>
<table>
<tr><td>Date</td><td><asp:Label id="lbErrorDate" runat="server" /></td></tr>
<tr><td>User</td><td><asp:Label id="lbUserID" runat="server" /></td></tr>
<tr><td>Page</td><td><asp:Label id="lbPage" runat="server" /></td></tr>
<tr><td>Message</td><td><asp:Label id="lbMessage" runat="server" /></td></tr>
</table>
<asp:Repeater id="rpValues" runat="server">
<HeaderTemplate><table id="tbValues"></HeaderTemplate>
<ItemTemplate><tr><td><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "name").ToString()) %></td><td><pre><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "value").ToString()) %></pre></td></tr></ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
