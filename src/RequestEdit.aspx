<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TRequestEdit" %>
<html><head><title>Request</title></head>
<body>
<form id="fmRequestEdit" method="post" runat="server">
<h3>Request</h3>
<asp:ValidationSummary id="vsSummary" runat="server" />
<table>
<tr><td>Project</td><td><asp:Label id="lbProject" runat="server" /></td></tr>
<tr><td>Area</td><td><asp:Label id="lbArea" runat="server" /></td></tr>
<tr><td>Title</td><td><asp:Label id="lbTitle" runat="server" /></td></tr>
<tr><td>Description</td><td><asp:Label id="lbDescription" runat="server" /></td></tr>
<tr><td>Type</td><td><asp:Label id="lbJobType" runat="server" /></td></tr>
<tr><td>Reason</td><td><asp:TextBox id="edReason" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><asp:RequiredFieldValidator id="rfReason" runat="server" ControlToValidate="edReason" ErrorMessage="The reason is required" Display="None" /></td></tr>
</table>
<asp:Button id="btSubmit" runat="server" Text="Submit again" /> <asp:Button id="btAccept" runat="server" Text="Accept" /> <asp:Button id="btReject" runat="server" Text="Reject" />
<asp:Button id="btDelete" runat="server" Text="Delete" CausesValidation="false" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
