<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TToDosList" %>
<html><head><title>To-dos</title></head>
<body>
<form id="fmToDosList" method="post" runat="server">
<h3>My to-dos</h3>
<table>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" DataSource='<%# dsData %>' DataMember="PROJECTSLIST" DataTextField="name" DataValueField="projectid" /></td></tr>
<tr><td>Status</td><td><asp:DropDownList id="cbStatus" runat="server" DataSource='<%# dsData %>' DataMember="STATUS" DataTextField="description" DataValueField="statusid" /></td></tr>
<tr><td>Title</td><td><asp:TextBox id="edTitle" runat="server" /></td></tr>
</table>
<asp:Button id="btSearch" runat="server" Text="Search" /> <asp:Button id="btCreate" runat="server" Text="Create" /> <asp:Button id="btPrint" runat="server" Text="Print" Enabled="false" />
<asp:DataGrid id="grToDo" runat="server" DataSource='<%# dsData %>' DataMember="TODOSLIST" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="10" AllowSorting="true">
<PagerStyle Mode="NumericPages" />
<Columns>
 <asp:TemplateColumn><ItemTemplate> <asp:LinkButton runat="server" CommandName="lkView" Text="View" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "todoid") %>' /> <asp:LinkButton runat="server" CommandName="lkEdit" Text="Edit" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "todoid") %>' /> </ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="todoid" HeaderText="ID" SortExpression="t.todoid #" />
 <asp:TemplateColumn HeaderText="Title" SortExpression="t.title #"><ItemTemplate><%# Server.HtmlEncode(DataBinder.Eval(Container.DataItem, "title").ToString()) %></ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="project" HeaderText="Project" SortExpression="p.name #" />
 <asp:BoundColumn DataField="status" HeaderText="Status" SortExpression="s.description #" />
</Columns>
</asp:DataGrid>
</form>
</body></html>
