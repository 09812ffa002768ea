<%@ Application Inherits="CCSAdminFramework.Global" Language="C#" %>
