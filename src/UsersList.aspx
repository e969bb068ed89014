<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TUsersList" %>
<html><head><title>Users</title></head>
<body>
<form id="fmUsersList" method="post" runat="server">
<h3>Users</h3>
<asp:ImageButton id="imSearch" runat="server" ImageUrl="images/Search.gif" AlternateText="Search" /> <asp:Label id="lbSearchPanel" runat="server" Text="Search" />
<asp:Panel id="pnSearch" runat="server">
<table>
<tr><td>User ID</td><td><asp:TextBox id="edUserID" runat="server" /></td></tr>
<tr><td>Name</td><td><asp:TextBox id="edName" runat="server" /></td></tr>
<tr><td>Level</td><td><asp:DropDownList id="cbLevel" runat="server"><asp:ListItem Value="" Text="&lt;All&gt;" /><asp:ListItem Value="Y">Administrators</asp:ListItem><asp:ListItem Value="N">Users</asp:ListItem></asp:DropDownList></td></tr>
</table>
<asp:Button id="btSearch" runat="server" Text="Search" /> <asp:Button id="btCreate" runat="server" Text="Create" />
</asp:Panel>
<asp:DataGrid id="grUser" runat="server" DataSource='<%# dsData %>' DataMember="USERSLIST" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="10" AllowSorting="true">
<PagerStyle Mode="NumericPages" />
<Columns>
 <asp:TemplateColumn><ItemTemplate> <asp:LinkButton runat="server" CommandName="lkView" Text="View" /> <asp:LinkButton runat="server" CommandName="lkEdit" Text="Edit" /> </ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="userid" HeaderText="User ID" SortExpression="userid #" />
 <asp:BoundColumn DataField="name" HeaderText="Name" SortExpression="name #" />
 <asp:BoundColumn DataField="email" HeaderText="E-mail" SortExpression="email #" />
 <asp:TemplateColumn HeaderText="Administrator" SortExpression="administrator #"><ItemTemplate><img src='<%# setAdminImageUrl(DataBinder.Eval(Container.DataItem, "administrator").ToString()) %>' alt='<%# DataBinder.Eval(Container.DataItem, "administrator") %>'></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</form>
</body></html>
