<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TStatsQuick" %>
<html><head><title>Quick figures</title></head><body><form id="fmStatsQuick" method="post" runat="server">
<h3><asp:Label id="lbTitle" runat="server" Text="Quick figures" /></h3>
<p><asp:ImageButton id="imAP" runat="server" ImageUrl="Images/Fill up.gif" AlternateText="fold" /> <asp:Label id="lbAP" runat="server" Text="Projects I manage" /></p>
<asp:Panel id="pnAP" runat="server">
<h4>Created</h4><table><tr>
<td valign="top">By project<asp:Repeater id="rpAPCJSBP" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "projectname") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By status<asp:Repeater id="rpAPCJSBS" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By priority<asp:Repeater id="rpAPCJSBR" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By type<asp:Repeater id="rpAPCJSBT" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
</tr></table>
<h4>Owned</h4><table><tr>
<td valign="top">By project<asp:Repeater id="rpAPOJSBP" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "projectname") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By status<asp:Repeater id="rpAPOJSBS" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By priority<asp:Repeater id="rpAPOJSBR" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By type<asp:Repeater id="rpAPOJSBT" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
</tr></table>
<h4>Assigned</h4><table><tr>
<td valign="top">By project<asp:Repeater id="rpAPAJSBP" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "projectname") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By status<asp:Repeater id="rpAPAJSBS" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By priority<asp:Repeater id="rpAPAJSBR" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By type<asp:Repeater id="rpAPAJSBT" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
</tr></table>
</asp:Panel>
<p><asp:ImageButton id="imUP" runat="server" ImageUrl="Images/Fill up.gif" AlternateText="fold" /> <asp:Label id="lbUP" runat="server" Text="Projects I work in" /></p>
<asp:Panel id="pnUP" runat="server">
<h4>Created</h4><table><tr>
<td valign="top">By project<asp:Repeater id="rpUPCJSBP" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "projectname") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By status<asp:Repeater id="rpUPCJSBS" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By priority<asp:Repeater id="rpUPCJSBR" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By type<asp:Repeater id="rpUPCJSBT" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
</tr></table>
<h4>Assigned</h4><table><tr>
<td valign="top">By project<asp:Repeater id="rpUPAJSBP" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "projectname") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By status<asp:Repeater id="rpUPAJSBS" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By priority<asp:Repeater id="rpUPAJSBR" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
<td valign="top">By type<asp:Repeater id="rpUPAJSBT" runat="server"><HeaderTemplate><table></HeaderTemplate><ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "description") %></td><td><%# DataBinder.Eval(Container.DataItem, "total") %></td></tr></ItemTemplate><FooterTemplate></table></FooterTemplate></asp:Repeater></td>
</tr></table>
</asp:Panel>
</form></body></html>
