<%@ Application Inherits="SolroTec.Global" Language="C#" %>
