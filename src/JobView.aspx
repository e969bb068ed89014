<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TJobView" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<html><head><title>Job</title></head>
<body>
<form id="fmJobView" method="post" runat="server">
<h3><asp:Label id="lbJobID" runat="server" /></h3>
<table>
<tr><td>Project</td><td><asp:Label id="lbProject" runat="server" /></td><td>Area</td><td><asp:Label id="lbArea" runat="server" /></td></tr>
<tr><td>Status</td><td><asp:Label id="lbStatus" runat="server" /></td><td>Priority</td><td><asp:Label id="lbPriority" runat="server" /></td></tr>
<tr><td>Type</td><td><asp:Label id="lbJobType" runat="server" /></td><td>Expiry date</td><td><asp:Label id="lbExpiryDate" runat="server" /></td></tr>
<tr><td>Created on</td><td><asp:Label id="lbCreatedOn" runat="server" /></td><td>Created by</td><td><asp:Label id="lbCreatedBy" runat="server" /></td></tr>
<tr><td>Owned by</td><td><asp:Label id="lbOwnedBy" runat="server" /></td><td>Assigned to</td><td><asp:Label id="lbAssignedTo" runat="server" /></td></tr>
<tr><td>Assigned on</td><td><asp:Label id="lbAssignedOn" runat="server" /></td><td>Closed on</td><td><asp:Label id="lbClosedOn" runat="server" /></td></tr>
<tr><td>Insert note</td><td><asp:Label id="lbInsertNote" runat="server" /></td><td>Owner note</td><td><asp:Label id="lbOwnerNote" runat="server" /></td></tr>
<tr><td>Close note</td><td colspan="3"><asp:Label id="lbCloseNote" runat="server" /></td></tr>
</table>
<iewc:TabStrip id="TabStrip" runat="server" TargetID="MultiPage">
 <iewc:Tab runat="server" Text="Description" /><iewc:Tab runat="server" Text="Comments" /><iewc:Tab runat="server" Text="History" />
</iewc:TabStrip>
<iewc:MultiPage id="MultiPage" runat="server">
 <iewc:PageView runat="server"><asp:Panel id="pnDescription" runat="server"><asp:Literal id="lbDescription" runat="server" /></asp:Panel></iewc:PageView>
 <iewc:PageView runat="server">
  <asp:Repeater id="rpComment" runat="server">
   <HeaderTemplate><table id="tbComments"></HeaderTemplate>
   <ItemTemplate><tr><td><%# DataBinder.Eval(Container.DataItem, "userid") %></td><td><%# FormatUserDate(DataBinder.Eval(Container.DataItem, "insertdate")) %></td><td><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "note").ToString()) %></td></tr></ItemTemplate>
   <FooterTemplate></table></FooterTemplate>
  </asp:Repeater>
 </iewc:PageView>
 <iewc:PageView runat="server">
  <asp:Repeater id="rpHistory" runat="server">
   <HeaderTemplate><table id="tbHistory"><tr><th>Changed on</th><th>Status</th><th>Priority</th><th>Owner</th><th>Assigned to</th><th>Assigned on</th></tr></HeaderTemplate>
   <ItemTemplate><tr><td><%# FormatUserDate(DataBinder.Eval(Container.DataItem, "changedate")) %></td><td><%# DataBinder.Eval(Container.DataItem, "status") %></td><td><%# DataBinder.Eval(Container.DataItem, "priority") %></td><td><%# DataBinder.Eval(Container.DataItem, "owneruserid") %></td><td><%# DataBinder.Eval(Container.DataItem, "assigneduserid") %></td><td><%# FormatUserDate(DataBinder.Eval(Container.DataItem, "assignmentdate")) %></td></tr></ItemTemplate>
   <FooterTemplate></table></FooterTemplate>
  </asp:Repeater>
 </iewc:PageView>
</iewc:MultiPage>
<asp:Button id="btEdit" runat="server" Text="Edit" /> <asp:Button id="btCommentAdd" runat="server" Text="Add comment" /> <asp:Button id="btViewRequest" runat="server" Text="View request" />
<asp:Button id="btPrint" runat="server" Text="Print" /> <asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
