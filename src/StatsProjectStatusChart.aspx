<%@ Page language="c#" AutoEventWireup="false" Inherits="BugBye.TStatsProjectStatusChart" %>
