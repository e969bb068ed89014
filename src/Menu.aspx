<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TMenu" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<html><head><title>Menu</title></head>
<body>
<form id="fmMenu" method="post" runat="server">
<iewc:TreeView id="tvMenu" runat="server">
 <iewc:TreeNode runat="server" Text="Home" NavigateUrl="Main.aspx" Target="main" />
 <iewc:TreeNode runat="server" Text="Work" Expanded="true">
  <iewc:TreeNode runat="server" Text="Jobs" NavigateUrl="JobsList.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="Projects" NavigateUrl="ProjectsList.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="Requests" NavigateUrl="RequestsList.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="To-dos" NavigateUrl="ToDosList.aspx" Target="main" />
 </iewc:TreeNode>
 <iewc:TreeNode runat="server" Text="Administration" Expanded="true">
  <iewc:TreeNode runat="server" Text="Users" NavigateUrl="UsersList.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="Errors" NavigateUrl="ErrorsList.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="My data" NavigateUrl="UserEdit.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="Backup and restore" NavigateUrl="BackupRestore.aspx" Target="main" />
 </iewc:TreeNode>
 <iewc:TreeNode runat="server" Text="Statistics" Expanded="true">
  <iewc:TreeNode runat="server" Text="Quick figures" NavigateUrl="StatsQuick.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="Project status" NavigateUrl="StatsProjectStatus.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="User activity" NavigateUrl="StatsUserActivity.aspx" Target="main" />
  <iewc:TreeNode runat="server" Text="User log" NavigateUrl="StatsUserLog.aspx" Target="main" />
 </iewc:TreeNode>
</iewc:TreeView>
<asp:Button id="btLogout" runat="server" Text="Logout" />
</form>
</body></html>
