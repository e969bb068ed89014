<%@ Application Inherits="BugBye.TGlobal" Language="C#" %>
