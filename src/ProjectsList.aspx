<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TProjectsList" %>
<html><head><title>Projects</title></head>
<body>
<form id="fmProjectsList" method="post" runat="server">
<h3>Projects</h3>
<table>
<tr><td>Name</td><td><asp:TextBox id="edName" runat="server" /></td></tr>
<tr><td>Right</td><td><asp:DropDownList id="cbRight" runat="server" DataSource='<%# dsData %>' DataMember="RIGHT" DataTextField="description" DataValueField="rightid" /></td></tr>
<tr><td>Created</td><td><asp:DropDownList id="cbCreationDate" runat="server"><asp:ListItem Value=""></asp:ListItem><asp:ListItem Value="A">After</asp:ListItem><asp:ListItem Value="B">Before</asp:ListItem><asp:ListItem Value="W">Within</asp:ListItem></asp:DropDownList>
 <asp:TextBox id="edCreationDateFrom" runat="server" Columns="10" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edCreationDateFrom', 'calendar', 'width=260,height=240')">
 <asp:TextBox id="edCreationDateTo" runat="server" Columns="10" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edCreationDateTo', 'calendar', 'width=260,height=240')"></td></tr>
</table>
<asp:Button id="btSearch" runat="server" Text="Search" /> <asp:Button id="btCreate" runat="server" Text="Create" /> <asp:Button id="btPrint" runat="server" Text="Print" Enabled="false" />
<asp:DataGrid id="grProject" runat="server" DataSource='<%# dsData %>' DataMember="PROJECT" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="10" AllowSorting="true">
<PagerStyle Mode="NumericPages" />
<Columns>
 <asp:TemplateColumn><ItemTemplate> <asp:LinkButton runat="server" CommandName="lkView" Text="View" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "projectid") %>' /> <asp:LinkButton runat="server" CommandName="lkEdit" Text="Edit" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "projectid") %>' /> </ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="projectid" HeaderText="ID" SortExpression="p.projectid #" />
 <asp:BoundColumn DataField="rightid" HeaderText="Right" SortExpression="up.rightid #" />
 <asp:BoundColumn DataField="name" HeaderText="Name" SortExpression="name #" />
 <asp:TemplateColumn HeaderText="Created" SortExpression="creationdate #"><ItemTemplate><%# FormatUserDate(DataBinder.Eval(Container.DataItem, "creationdate").ToString()) %></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</form>
</body></html>
