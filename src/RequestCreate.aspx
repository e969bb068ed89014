<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TRequestCreate" %>
<html><head><title>Submit request</title></head>
<body>
<form id="fmRequestCreate" method="post" runat="server">
<h3>Submit request</h3>
<asp:ValidationSummary id="vsGeneral" runat="server" />
<table>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" AutoPostBack="true" DataTextField="name" DataValueField="projectid" /><asp:RequiredFieldValidator id="rfProject" runat="server" ControlToValidate="cbProject" ErrorMessage="The project is required" Display="None" /></td></tr>
<tr><td>Area</td><td><asp:DropDownList id="cbArea" runat="server" DataTextField="name" DataValueField="areaid" /><asp:RequiredFieldValidator id="rfArea" runat="server" ControlToValidate="cbArea" ErrorMessage="The area is required" Display="None" /></td></tr>
<tr><td>Title</td><td><asp:TextBox id="edTitle" runat="server" Columns="60" /><asp:RequiredFieldValidator id="rfTitle" runat="server" ControlToValidate="edTitle" ErrorMessage="The title is required" Display="None" /></td></tr>
<tr><td>Description</td><td><asp:TextBox id="edDescription" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><asp:RequiredFieldValidator id="rfDescription" runat="server" ControlToValidate="edDescription" ErrorMessage="The description is required" Display="None" /></td></tr>
<tr><td>Type</td><td><asp:DropDownList id="cbJobType" runat="server" DataTextField="description" DataValueField="jobtypeid" /></td></tr>
<tr><td>Priority</td><td><asp:DropDownList id="cbPriority" runat="server" DataTextField="description" DataValueField="priorityid" /></td></tr>
</table>
<asp:Button id="btSubmit" runat="server" Text="Submit" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
