<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <title>Versions</title>
</head>
<body>
    <table id="versions"></table>
    <script type="text/javascript">
        // Fills the table from the anonymous JSON actions: this application's version, then the
        // catalogue's applications.
        function addRow(name, value) {
            var row = document.getElementById("versions").insertRow(-1);
            row.insertCell(0).textContent = name;
            row.insertCell(1).textContent = value || "";
        }
        function getJson(url, done) {
            var request = new XMLHttpRequest();
            request.onload = function () { done(JSON.parse(request.responseText)); };
            request.open("GET", url);
            request.send();
        }
        getJson("<%: Url.Action("GetVersion") %>", function (version) {
            addRow("CCSAdminFramework", version.Version);
            addRow("Cyrarix.Common", version.CCSCommonVersion);
            addRow("Cyrarix.CCSWeb.Common", version.CCSWebCoreVersion);
            getJson("<%: Url.Action("GetPackageVersion") %>", function (result) {
                var modules = result.Value ? result.Value.cpModuleVerion : [];
                for (var i = 0; i < modules.length; i++) {
                    addRow(modules[i].Name, modules[i].Url);
                }
            });
        });
    </script>
</body>
</html>
