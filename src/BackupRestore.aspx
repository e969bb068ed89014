<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TBackupRestore" %>
<html><head><title>Backup and restore</title>
<script>function SelRow(ARadio, AFileName) { document.getElementById('hdFileName').value = AFileName; }</script>
</head>
<body>
<form id="fmBackupRestore" method="post" runat="server">
<h3>Backup and restore</h3>
<input type="hidden" id="hdFileName" runat="server" />
<table id="tbBackup" runat="server">
<tr><th></th><th>File</th><th>Date</th><th>Size</th></tr>
<tr><td colspan="4"></td></tr>
</table>
<asp:Button id="btBackup" runat="server" Text="Backup" /> <asp:Button id="btRestore" runat="server" Text="Restore" />
<asp:Label id="lbResult" runat="server" />
</form>
</body></html>
