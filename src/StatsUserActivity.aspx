<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TStatsUserActivity" %>
<html><head><title>User activity</title></head>
<body>
<form id="fmStatsUserActivity" method="post" runat="server">
<h3>User activity</h3>
<table><tr>
<td>Projects<br><asp:ListBox id="lxAvailable" runat="server" SelectionMode="Multiple" Rows="8" DataSource='<%# dsData %>' DataMember="AVAILABLE" DataTextField="name" DataValueField="projectid" /></td>
<td><asp:Button id="btAdd" runat="server" Text="&gt;&gt;" /><br><asp:Button id="btRemove" runat="server" Text="&lt;&lt;" /></td>
<td>Selected<br><asp:ListBox id="lxSelected" runat="server" SelectionMode="Multiple" Rows="8" /></td>
</tr></table>
<asp:Button id="btShow" runat="server" Text="Show" />
<asp:DataGrid id="grStats" runat="server" DataSource='<%# dsData %>' DataMember="FINALRESULT" />
</form>
</body></html>
