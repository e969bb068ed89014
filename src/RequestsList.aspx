<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TRequestsList" %>
<html><head><title>Requests</title></head>
<body>
<form id="fmRequestsList" method="post" runat="server">
<h3>Requests</h3>
<table>
<tr><td>Requests</td><td><asp:DropDownList id="cbLevel" runat="server" AutoPostBack="true"><asp:ListItem Value="1, 3">My requests</asp:ListItem><asp:ListItem Value="0">Requests to handle</asp:ListItem></asp:DropDownList></td></tr>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" DataSource='<%# dsData %>' DataMember="PROJECTSLIST" DataTextField="name" DataValueField="projectid" /></td></tr>
<tr><td>Type</td><td><asp:DropDownList id="cbJobType" runat="server" DataSource='<%# dsData %>' DataMember="JOBTYPE" DataTextField="description" DataValueField="taskid" /></td></tr>
<tr><td>Status</td><td><asp:DropDownList id="cbStatus" runat="server" DataSource='<%# dsData %>' DataMember="STATUS" DataTextField="description" DataValueField="statusid" /></td></tr>
<tr><td>Title</td><td><asp:TextBox id="edTitle" runat="server" /></td></tr>
</table>
<asp:Button id="btSearch" runat="server" Text="Search" /> <asp:Button id="btCreate" runat="server" Text="Create" /> <asp:Button id="btPrint" runat="server" Text="Print" Enabled="false" />
<asp:DataGrid id="grRequest" runat="server" DataSource='<%# dsData %>' DataMember="REQUESTSLIST" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="10" AllowSorting="true">
<PagerStyle Mode="NumericPages" />
<Columns>
 <asp:TemplateColumn><ItemTemplate> <asp:LinkButton runat="server" CommandName="lkView" Text="View" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "requestid") %>' /> <asp:LinkButton runat="server" CommandName="lkEdit" Text="Edit" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "requestid") %>' /> </ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="requestid" HeaderText="ID" SortExpression="r.requestid #" />
 <asp:TemplateColumn HeaderText="Title" SortExpression="title #"><ItemTemplate><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "title").ToString()) %></ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="project" HeaderText="Project" SortExpression="p.name #" />
 <asp:BoundColumn DataField="status" HeaderText="Status" SortExpression="s.description #" />
</Columns>
</asp:DataGrid>
</form>
</body></html>
