<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TJobCommentAdd" %>
<html><head><title>Add comment</title></head>
<body>
<form id="fmJobCommentAdd" method="post" runat="server">
<h3>Add comment</h3>
<asp:ValidationSummary id="vsGeneral" runat="server" />
<asp:TextBox id="edComment" runat="server" TextMode="MultiLine" Rows="6" Columns="60" />
<asp:RequiredFieldValidator id="rfComment" runat="server" ControlToValidate="edComment" ErrorMessage="The comment is required" Display="None" /><br>
<asp:Button id="btSave" runat="server" Text="Save" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
