<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TErrorsList" %>
<html><head><title>Errors</title></head>
<body>
<form id="fmName" method="post" runat="server">
<h3>Errors</h3>
<asp:DropDownList id="cbDate" runat="server"><asp:ListItem Value=""></asp:ListItem><asp:ListItem Value="A">After</asp:ListItem><asp:ListItem Value="B">Before</asp:ListItem><asp:ListItem Value="W">Within</asp:ListItem></asp:DropDownList>
<asp:TextBox id="edDateFrom" runat="server" Columns="10" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edDateFrom', 'calendar', 'width=260,height=240')">
<asp:TextBox id="edDateTo" runat="server" Columns="10" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edDateTo', 'calendar', 'width=260,height=240')">
<asp:CustomValidator id="cvDates" runat="server" ErrorMessage="A date range needs its dates as dd/mm/yyyy" Display="None" />
<asp:Button id="btSearch" runat="server" Text="Search" />
<asp:DataGrid id="grError" runat="server" DataSource='<%# dsData %>' DataMember="ERRORSLIST" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="10" AllowSorting="true">
<PagerStyle Mode="NumericPages" />
<Columns>
 <asp:TemplateColumn><ItemTemplate> <asp:LinkButton runat="server" CommandName="lkView" Text="View" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "errorid") %>' /> </ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="errorid" HeaderText="ID" SortExpression="errorid #" />
 <asp:TemplateColumn HeaderText="Date" SortExpression="errordate #"><ItemTemplate><%# FormatUserDate(DataBinder.Eval(Container.DataItem, "errordate").ToString().Substring(0, 8), DataBinder.Eval(Container.DataItem, "errordate").ToString().Substring(8, 6)) %></ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="userid" HeaderText="User" SortExpression="userid #" />
 <asp:BoundColumn DataField="page" HeaderText="Page" SortExpression="page #" />
 <asp:BoundColumn DataField="message" HeaderText="Message" />
</Columns>
</asp:DataGrid>
</form>
</body></html>
