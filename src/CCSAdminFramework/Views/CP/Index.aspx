<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<CCSAdminFramework.Models.CPExtendedFilesModel>" %>
<%@ Import Namespace="CCSAdminFramework.Resources" %>
<!DOCTYPE html>
<html>
<head>
    <title><%: Localization.ControlPanelTitle %></title>
<% foreach (var filePath in Model.FilePaths) { %>
<%     if (filePath.EndsWith(".css", StringComparison.OrdinalIgnoreCase)) { %>
    <link rel="stylesheet" type="text/css" href="<%: filePath %>" />
<%     } else if (filePath.EndsWith(".js", StringComparison.OrdinalIgnoreCase)) { %>
    <script type="text/javascript" src="<%: filePath %>"></script>
<%     } %>
<% } %>
</head>
<body>
    <div id="controlPanel" data-apps-url="<%: Url.Action("GetApps") %>" data-gadgets-url="<%: Url.Action("GetGadgets") %>" data-view-url="<%: Url.Action("CPView") %>"></div>
    <a id="logOff" href="<%: Url.Action("LogOff", "Account") %>"><%: Localization.ControlPanelCloseButtonTitle %></a>
</body>
</html>
