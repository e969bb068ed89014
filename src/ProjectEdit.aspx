<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TProjectEdit" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<html><head><title>Project</title></head>
<body>
<form id="fmProjectEdit" method="post" runat="server">
<h3>Project</h3>
<asp:ValidationSummary id="vsError" runat="server" />
<asp:RequiredFieldValidator id="fvName" runat="server" ControlToValidate="edName" ErrorMessage="The name is required" Display="None" />
<asp:RequiredFieldValidator id="fvDescription" runat="server" ControlToValidate="edDescription" ErrorMessage="The description is required" Display="None" />
<asp:CustomValidator id="cvUser" runat="server" ErrorMessage="The first right needs a user" Display="None" />
<asp:CustomValidator id="cvAreas" runat="server" ErrorMessage="The project needs an area" Display="None" />
<table>
<tr><td>Created on</td><td><asp:Label id="lbCreationDate" runat="server" /> by <asp:Label id="lbCreationUserID" runat="server" /></td></tr>
<tr><td>Name</td><td><asp:TextBox id="edName" runat="server" Columns="60" /></td></tr>
<tr><td>Description</td><td><asp:TextBox id="edDescription" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></td></tr>
</table>
<table><tr>
<td>Available users<br><asp:ListBox id="lxAvailableUsers" runat="server" Rows="8" DataSource='<%# dsData %>' DataMember="AVAILABLEUSERS" DataTextField="userid" DataValueField="userid" /></td>
<td><asp:Button id="btInclude" runat="server" Text="&gt;&gt;" CausesValidation="false" /><br><asp:Button id="btExclude" runat="server" Text="&lt;&lt;" CausesValidation="false" /></td>
<td>Users by right<iewc:TreeView id="tvSelectedUsers" runat="server" /></td>
</tr></table>
<h4>Areas</h4>
<asp:Label id="lbError" runat="server" ForeColor="Red" Visible="false" /><br>
<asp:TextBox id="edAreaName" runat="server" /> <asp:Button id="btAdd" runat="server" Text="Add" CausesValidation="false" /> <input type="button" id="btRemove" runat="server" value="Remove" disabled="disabled" causesvalidation="false" /><br>
<asp:ListBox id="lxArea" runat="server" Rows="6" AutoPostBack="true" DataSource='<%# dsData %>' DataMember="AREASLIST" DataTextField="name" DataValueField="areaid" /><br>
<asp:Button id="btSave" runat="server" Text="Save" /> <input type="button" id="btDelete" runat="server" value="Delete" causesvalidation="false" /> <asp:Button id="btBack" runat="server" Text="Back" CausesValidation="false" />
</form>
</body></html>
