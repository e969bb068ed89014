<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TJobsList" %>
<html><head><title>Jobs</title>
<script>function openCalendar(f) { window.open('Calendar.aspx?CONTROLNAME=forms[0].' + f, 'calendar', 'width=260,height=240'); }</script>
</head>
<body>
<form id="fmJobsList" method="post" runat="server">
<h3>Jobs</h3>
<table>
<tr><td>Project</td><td><asp:DropDownList id="cbProject" runat="server" DataSource='<%# dsData %>' DataMember="PROJECT" DataTextField="name" DataValueField="projectid" /></td>
 <td>Type</td><td><asp:DropDownList id="cbJobType" runat="server" DataSource='<%# dsData %>' DataMember="JOBTYPE" DataTextField="description" DataValueField="taskid" /></td></tr>
<tr><td>Status</td><td><asp:DropDownList id="cbStatus" runat="server" DataSource='<%# dsData %>' DataMember="STATUS" DataTextField="description" DataValueField="statusid" /></td>
 <td>Priority</td><td><asp:DropDownList id="cbPriority" runat="server" DataSource='<%# dsData %>' DataMember="PRIORITY" DataTextField="description" DataValueField="priorityid" /></td></tr>
<tr><td>Title</td><td colspan="3"><asp:TextBox id="edTitle" runat="server" /></td></tr>
<tr><td>Inserted</td><td colspan="3"><asp:DropDownList id="cbInsertDate" runat="server"><asp:ListItem Value=""></asp:ListItem><asp:ListItem Value="A">After</asp:ListItem><asp:ListItem Value="B">Before</asp:ListItem><asp:ListItem Value="W">Within</asp:ListItem></asp:DropDownList>
 <asp:TextBox id="edInsertDateFrom" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edInsertDateFrom')">
 <asp:TextBox id="edInsertDateTo" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edInsertDateTo')">
 by <asp:DropDownList id="cbUserInsertedBy" runat="server" DataSource='<%# dsData %>' DataMember="USER" DataTextField="userid" DataValueField="appvalue" /></td></tr>
<tr><td>Assigned</td><td colspan="3"><asp:DropDownList id="cbAssignmentDate" runat="server"><asp:ListItem Value=""></asp:ListItem><asp:ListItem Value="A">After</asp:ListItem><asp:ListItem Value="B">Before</asp:ListItem><asp:ListItem Value="W">Within</asp:ListItem></asp:DropDownList>
 <asp:TextBox id="edAssignmentDateFrom" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edAssignmentDateFrom')">
 <asp:TextBox id="edAssignmentDateTo" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edAssignmentDateTo')">
 by <asp:DropDownList id="cbUserAssignedBy" runat="server" DataSource='<%# dsData %>' DataMember="USER" DataTextField="userid" DataValueField="appvalue" />
 to <asp:DropDownList id="cbUserAssignedTo" runat="server" DataSource='<%# dsData %>' DataMember="USER" DataTextField="userid" DataValueField="appvalue" /></td></tr>
<tr><td>Closed</td><td colspan="3"><asp:DropDownList id="cbCloseDate" runat="server"><asp:ListItem Value=""></asp:ListItem><asp:ListItem Value="A">After</asp:ListItem><asp:ListItem Value="B">Before</asp:ListItem><asp:ListItem Value="W">Within</asp:ListItem></asp:DropDownList>
 <asp:TextBox id="edCloseDateFrom" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edCloseDateFrom')">
 <asp:TextBox id="edCloseDateTo" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edCloseDateTo')"></td></tr>
<tr><td>Expiry</td><td colspan="3"><asp:DropDownList id="cbExpiryDate" runat="server"><asp:ListItem Value=""></asp:ListItem><asp:ListItem Value="A">After</asp:ListItem><asp:ListItem Value="B">Before</asp:ListItem><asp:ListItem Value="W">Within</asp:ListItem></asp:DropDownList>
 <asp:TextBox id="edExpiryDateFrom" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edExpiryDateFrom')">
 <asp:TextBox id="edExpiryDateTo" runat="server" Columns="10" /><input type="button" value="..." onclick="openCalendar('edExpiryDateTo')"></td></tr>
<tr><td>Highlight</td><td colspan="3"><asp:RadioButtonList id="rbHighlight" runat="server" RepeatDirection="Horizontal"><asp:ListItem Value="N" Selected="True">None</asp:ListItem><asp:ListItem Value="T">Type</asp:ListItem><asp:ListItem Value="S">Status</asp:ListItem><asp:ListItem Value="P">Priority</asp:ListItem></asp:RadioButtonList></td></tr>
</table>
<asp:CustomValidator id="cvDates" runat="server" ErrorMessage="A date range needs its dates as dd/mm/yyyy" Display="None" />
<asp:Button id="btSearch" runat="server" Text="Search" /> <asp:Button id="btCreate" runat="server" Text="Create" />
<asp:Button id="btExport" runat="server" Text="Export" Enabled="false" /> <asp:Button id="btPrint" runat="server" Text="Print" Enabled="false" />
<asp:DataGrid id="grJob" runat="server" DataSource='<%# dsData %>' DataMember="JOBSLIST" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="10" AllowSorting="true">
<PagerStyle Mode="NumericPages" />
<Columns>
 <asp:TemplateColumn><ItemTemplate> <asp:LinkButton runat="server" CommandName="lkView" Text="View" /> <asp:LinkButton runat="server" CommandName="lkEdit" Text="Edit" /> </ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="jobid" HeaderText="ID" SortExpression="j.jobid #" />
 <asp:BoundColumn DataField="title" HeaderText="Title" SortExpression="title #" />
 <asp:TemplateColumn HeaderText="Project" SortExpression="project #"><ItemTemplate><a href="#" onclick="window.open('ProjectPopup.aspx?FROM=JL&PROJECTID=<%# DataBinder.Eval(Container.DataItem, "projectid") %>', 'project', 'width=400,height=300'); return false;"><%# DataBinder.Eval(Container.DataItem, "project") %></a></ItemTemplate></asp:TemplateColumn>
 <asp:BoundColumn DataField="jobtype" HeaderText="Type" SortExpression="jobtype #" />
 <asp:BoundColumn DataField="status" HeaderText="Status" SortExpression="status #" />
 <asp:BoundColumn DataField="priority" HeaderText="Priority" SortExpression="priority #" />
 <asp:TemplateColumn HeaderText="Owner" SortExpression="owneruserid #"><ItemTemplate><a href="#" onclick="window.open('UserPopup.aspx?USERID=<%# DataBinder.Eval(Container.DataItem, "owneruserid") %>', 'user', 'width=400,height=300'); return false;"><%# DataBinder.Eval(Container.DataItem, "owneruserid") %></a></ItemTemplate></asp:TemplateColumn>
 <asp:TemplateColumn HeaderText="Assigned to" SortExpression="assigneduserid #"><ItemTemplate><a href="#" onclick="window.open('UserPopup.aspx?USERID=<%# DataBinder.Eval(Container.DataItem, "assigneduserid") %>', 'user', 'width=400,height=300'); return false;"><%# DataBinder.Eval(Container.DataItem, "assigneduserid") %></a></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</form>
</body></html>
