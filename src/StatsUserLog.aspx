<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TStatsUserLog" %>
<html><head><title>User log</title></head>
<body>
<form id="fmStatsUserLog" method="post" runat="server">
<h3>User log</h3>
<table><tr>
<td>Users<br><asp:ListBox id="lxAvailable" runat="server" SelectionMode="Multiple" Rows="8" DataSource='<%# dsData %>' DataMember="AVAILABLE" DataTextField="userid" DataValueField="userid" /></td>
<td><asp:Button id="btAdd" runat="server" Text="&gt;&gt;" /><br><asp:Button id="btRemove" runat="server" Text="&lt;&lt;" /></td>
<td>Selected<br><asp:ListBox id="lxSelected" runat="server" SelectionMode="Multiple" Rows="8" /></td>
</tr></table>
From <asp:TextBox id="edDateFrom" runat="server" Columns="10" /><asp:RegularExpressionValidator id="reDateFrom" runat="server" ControlToValidate="edDateFrom" ValidationExpression="\d{2}/\d{2}/\d{4}" ErrorMessage="The dates must be dd/mm/yyyy" Display="None" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edDateFrom', 'calendar', 'width=260,height=240')">
to <asp:TextBox id="edDateTo" runat="server" Columns="10" /><asp:RegularExpressionValidator id="reDateTo" runat="server" ControlToValidate="edDateTo" ValidationExpression="\d{2}/\d{2}/\d{4}" ErrorMessage="The dates must be dd/mm/yyyy" Display="None" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edDateTo', 'calendar', 'width=260,height=240')">
<asp:Button id="btShow" runat="server" Text="Show" />
<asp:DataGrid id="grResult" runat="server" DataSource='<%# dsData %>' DataMember="RESULT" AutoGenerateColumns="false" AllowSorting="true">
<Columns>
 <asp:BoundColumn DataField="userid" HeaderText="User ID" SortExpression="u.userid #" />
 <asp:BoundColumn DataField="name" HeaderText="Name" SortExpression="name #" />
 <asp:BoundColumn DataField="email" HeaderText="E-mail" SortExpression="email #" />
 <asp:BoundColumn DataField="total" HeaderText="Log-ins" SortExpression="total #" />
</Columns>
</asp:DataGrid>
</form>
</body></html>
