<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.ToDoCreate" %>
<html><head><title>Create to-do</title></head>
<body>
<form id="fmToDoCreate" method="post" runat="server">
<h3>Create to-do</h3>
<asp:ValidationSummary id="vsGeneral" runat="server" />
<table>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" AutoPostBack="true" DataTextField="name" DataValueField="projectid" /><asp:RequiredFieldValidator id="rfProject" runat="server" ControlToValidate="cbProject" ErrorMessage="The project is required" Display="None" /></td></tr>
<tr><td>Area</td><td><asp:DropDownList id="cbArea" runat="server" DataTextField="name" DataValueField="areaid" /><asp:RequiredFieldValidator id="rfArea" runat="server" ControlToValidate="cbArea" ErrorMessage="The area is required" Display="None" /></td></tr>
<tr><td>Title</td><td><asp:TextBox id="edTitle" runat="server" Columns="60" /><asp:RequiredFieldValidator id="rfTitle" runat="server" ControlToValidate="edTitle" ErrorMessage="The title is required" Display="None" /></td></tr>
<tr><td>Description</td><td><asp:TextBox id="edDescription" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><asp:RequiredFieldValidator id="rfDescription" runat="server" ControlToValidate="edDescription" ErrorMessage="The description is required" Display="None" /></td></tr>
</table>
<asp:Button id="btSave" runat="server" Text="Save" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
