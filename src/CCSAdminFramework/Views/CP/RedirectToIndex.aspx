<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="refresh" content="0;url=<%: Url.Action("Index") %>" />
    <script type="text/javascript">window.location.replace("<%: Url.Action("Index") %>");</script>
</head>
<body>
    <a id="toIndex" href="<%: Url.Action("Index") %>"><%: Url.Action("Index") %></a>
</body>
</html>
