<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TCalendar" %>
<html><head><title>Calendar</title></head>
<body>
<form id="fmCalendar" method="post" runat="server">
<asp:Calendar id="clDate" runat="server" />
</form>
</body></html>
