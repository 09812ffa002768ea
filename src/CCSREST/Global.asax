<%@ Application Inherits="CCSREST.Global" Language="C#" %>
