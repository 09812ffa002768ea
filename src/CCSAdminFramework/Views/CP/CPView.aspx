<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<CCSAdminFramework.Models.CPExtendedFilesModel>" %>
<%@ Import Namespace="CCSAdminFramework.Resources" %>
<!DOCTYPE html>
<html>
<head>
    <title><%: Localization.CPViewDialogsTitle %></title>
<% foreach (var filePath in Model.FilePaths) { %>
<%     if (filePath.EndsWith(".css", StringComparison.OrdinalIgnoreCase)) { %>
    <link rel="stylesheet" type="text/css" href="<%: filePath %>" />
<%     } else if (filePath.EndsWith(".js", StringComparison.OrdinalIgnoreCase)) { %>
    <script type="text/javascript" src="<%: filePath %>"></script>
<%     } %>
<% } %>
</head>
<body>
    <div id="cpView" data-app-id="<%: ViewBag.CPAppId %>" data-app-url="<%: Url.Action("GetApp", new { cpAppId = ViewBag.CPAppId }) %>" data-aspects-url="<%: Url.Action("GetAspects", new { cpAppId = ViewBag.CPAppId }) %>"></div>
    <a id="backToIndex" href="<%: Url.Action("Index") %>"><%: Localization.BTN_CPViewDialogsBack %></a>
</body>
</html>
