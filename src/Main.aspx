<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TMain" %>
<html><head><title>Home</title></head>
<body>
<form id="fmMain" method="post" runat="server">
<h3>Jobs I created</h3>
<asp:Repeater id="rpCreatedJob" runat="server">
<HeaderTemplate><table id="tbCreated"></HeaderTemplate>
<ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "DESCRIPTION") %></td><td><asp:LinkButton runat="server" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "STATUSID") %>' Text='<%# DataBinder.Eval(Container.DataItem, "TOTAL") %>' /></td></tr></ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<h3>Jobs I own</h3>
<asp:Repeater id="rpOwnedJob" runat="server">
<HeaderTemplate><table id="tbOwned"></HeaderTemplate>
<ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "DESCRIPTION") %></td><td><asp:LinkButton runat="server" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "STATUSID") %>' Text='<%# DataBinder.Eval(Container.DataItem, "TOTAL") %>' /></td></tr></ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<h3>Jobs assigned to me</h3>
<asp:Repeater id="rpAssignedJob" runat="server">
<HeaderTemplate><table id="tbAssigned"></HeaderTemplate>
<ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "DESCRIPTION") %></td><td><asp:LinkButton runat="server" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "STATUSID") %>' Text='<%# DataBinder.Eval(Container.DataItem, "TOTAL") %>' /></td></tr></ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
</form>
</body></html>
