<%@ Application Inherits="CCSAdminReporting.Global" Language="C#" %>
