<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TToDoEdit" %>
<html><head><title>Edit to-do</title></head>
<body>
<form id="fmToDoEdit" method="post" runat="server">
<h3>Edit to-do</h3>
<table>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" AutoPostBack="true" DataSource='<%# dsData %>' DataMember="PROJECTSLIST" DataTextField="name" DataValueField="projectid" /></td></tr>
<tr><td>Area</td><td><asp:DropDownList id="cbArea" runat="server" DataSource='<%# dsData %>' DataMember="AREASLIST" DataTextField="name" DataValueField="areaid" /><asp:RequiredFieldValidator id="rfArea" runat="server" ControlToValidate="cbArea" ErrorMessage="The area is required" Display="None" /></td></tr>
<tr><td>Title</td><td><asp:TextBox id="edTitle" runat="server" Columns="60" /></td></tr>
<tr><td>Description</td><td><asp:TextBox id="edDescription" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /></td></tr>
<tr><td>Status</td><td><asp:DropDownList id="cbStatus" runat="server" DataSource='<%# dsData %>' DataMember="STATUSLIST" DataTextField="description" DataValueField="todostatusid" /></td></tr>
</table>
<asp:Button id="btSave" runat="server" Text="Save" /> <input type="button" id="btDelete" runat="server" value="Delete" causesvalidation="false" /> <asp:Button id="btBack" runat="server" Text="Back" />
</form>
</body></html>
