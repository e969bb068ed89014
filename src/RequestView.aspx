<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TRequestView" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<html><head><title>Request</title></head>
<body>
<form id="fmRequestView" method="post" runat="server">
<h3><asp:Label id="lbRequest" runat="server" Text="Request" /></h3>
<table>
<tr><td>Project</td><td><asp:Label id="lbProject" runat="server" /></td></tr>
<tr><td>Area</td><td><asp:Label id="lbArea" runat="server" /></td></tr>
<tr><td>Title</td><td><asp:Label id="lbTitle" runat="server" /></td></tr>
<tr><td>Type</td><td><asp:Label id="lbJobType" runat="server" /></td></tr>
<tr><td>Status</td><td><asp:Label id="lbStatus" runat="server" /></td></tr>
</table>
<iewc:TabStrip id="TabStrip" runat="server" TargetID="MultiPage"><iewc:Tab runat="server" Text="Description" /><iewc:Tab runat="server" Text="History" /></iewc:TabStrip>
<iewc:MultiPage id="MultiPage" runat="server">
 <iewc:PageView runat="server"><asp:Label id="lbDescription" runat="server" /></iewc:PageView>
 <iewc:PageView runat="server">
  <asp:Repeater id="rpHistory" runat="server">
   <HeaderTemplate><table id="tbHistory"><tr><th>Date</th><th>User</th><th>Status</th><th>Notes</th></tr></HeaderTemplate>
   <ItemTemplate><tr><td><%# FormatUserDate(DataBinder.Eval(Container.DataItem, "insertdate").ToString().Substring(0, 8), DataBinder.Eval(Container.DataItem, "insertdate").ToString().Substring(8, 6)) %></td><td><%# DataBinder.Eval(Container.DataItem, "insertuserid") %></td><td><%# DataBinder.Eval(Container.DataItem, "status") %></td><td><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "notes").ToString()) %></td></tr></ItemTemplate>
   <FooterTemplate></table></FooterTemplate>
  </asp:Repeater>
 </iewc:PageView>
</iewc:MultiPage>
<asp:Button id="btEdit" runat="server" Text="Edit" /> <asp:Button id="btPrint" runat="server" Text="Print" /> <asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
