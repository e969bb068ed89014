<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TJobEdit" %>
<html><head><title>Edit job</title></head>
<body>
<form id="fmJobEdit" method="post" runat="server">
<h3>Edit job</h3>
<table>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" AutoPostBack="true" DataSource='<%# dsData %>' DataMember="PROJECTSLIST" DataTextField="name" DataValueField="projectid" /></td></tr>
<tr><td>Area</td><td><asp:DropDownList id="cbArea" runat="server" DataSource='<%# dsData %>' DataMember="AREASLIST" DataTextField="name" DataValueField="areaid" /><asp:RequiredFieldValidator id="rfArea" runat="server" ControlToValidate="cbArea" ErrorMessage="The area is required" Display="None" /></td></tr>
<tr><td>Title</td><td><asp:TextBox id="edTitle" runat="server" Columns="60" /></td></tr>
<tr><td>Description</td><td><asp:TextBox id="edDescription" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /></td></tr>
<tr><td>Priority</td><td><asp:DropDownList id="cbPriority" runat="server" DataSource='<%# dsData %>' DataMember="PRIORITYLIST" DataTextField="description" DataValueField="priorityid" /></td></tr>
<tr><td>Type</td><td><asp:DropDownList id="cbJobType" runat="server" DataSource='<%# dsData %>' DataMember="JOBTYPE" DataTextField="description" DataValueField="jobtypeid" /></td></tr>
<tr><td>Status</td><td><asp:DropDownList id="cbStatus" runat="server" DataSource='<%# dsData %>' DataMember="STATUSLIST" DataTextField="description" DataValueField="statusid" /></td></tr>
<tr><td>Assigned to</td><td><asp:DropDownList id="cbUserID" runat="server" DataSource='<%# dsData %>' DataMember="USERSLIST" DataTextField="userid" DataValueField="userid" /></td></tr>
<tr><td>Expiry date</td><td><asp:TextBox id="edExpiryDate" runat="server" Columns="10" /><asp:RegularExpressionValidator id="reExpiryDate" runat="server" ControlToValidate="edExpiryDate" ValidationExpression="\d{2}/\d{2}/\d{4}" ErrorMessage="The expiry date must be dd/mm/yyyy" Display="None" /><input type="button" value="..." onclick="window.open('Calendar.aspx?CONTROLNAME=forms[0].edExpiryDate', 'calendar', 'width=260,height=240')"></td></tr>
<tr><td>Owner note</td><td><asp:TextBox id="edOwnerNote" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></td></tr>
<tr><td>Close note</td><td><asp:TextBox id="edCloseNote" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></td></tr>
</table>
<asp:Button id="btSave" runat="server" Text="Save" /> <input type="button" id="btDelete" runat="server" value="Delete" causesvalidation="false" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
