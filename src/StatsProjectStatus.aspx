<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.StatsProjectStatus" %>
<html><head><title>Project status</title></head>
<body>
<form id="fmStatsProjectStatus" method="post" runat="server">
<h3>Project status</h3>
<table><tr>
<td>Projects<br><asp:ListBox id="lxAvailable" runat="server" SelectionMode="Multiple" Rows="8" DataSource='<%# dsData %>' DataMember="AVAILABLE" DataTextField="name" DataValueField="projectid" /></td>
<td><asp:Button id="btAdd" runat="server" Text="&gt;&gt;" /><br><asp:Button id="btRemove" runat="server" Text="&lt;&lt;" /></td>
<td>Selected<br><asp:ListBox id="lxSelected" runat="server" SelectionMode="Multiple" Rows="8" /></td>
</tr></table>
<asp:RadioButtonList id="rlShow" runat="server" RepeatDirection="Horizontal"><asp:ListItem Value="G" Selected="True">Grid</asp:ListItem><asp:ListItem Value="C">Chart</asp:ListItem></asp:RadioButtonList>
<asp:Button id="btShow" runat="server" Text="Show" />
<asp:DataGrid id="grStats" runat="server" DataSource='<%# dsData %>' DataMember="FINALRESULT" />
<asp:Image id="imResult" runat="server" ImageUrl="StatsProjectStatusChart.aspx" Visible="false" />
</form>
</body></html>
