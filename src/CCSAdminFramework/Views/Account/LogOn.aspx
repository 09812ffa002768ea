<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<CCSAdminFramework.Models.LogOnModel>" %>
<%@ Import Namespace="CCSAdminFramework.Resources" %>
<!DOCTYPE html>
<html>
<head>
    <title><%: Localization.LogOnTitle %></title>
</head>
<body>
    <p><%: Localization.LogOnInfo %></p>
    <% using (Html.BeginForm("LogOn", "Account", new { ReturnUrl = Request.QueryString["ReturnUrl"] })) { %>
        <%: Html.ValidationSummary(true) %>
        <fieldset>
            <legend><%: Localization.LogOnAccountTitle %></legend>
            <div>
                <%: Html.LabelFor(m => m.UserName) %>
                <%: Html.TextBoxFor(m => m.UserName) %>
                <%: Html.ValidationMessageFor(m => m.UserName) %>
            </div>
            <div>
                <%: Html.LabelFor(m => m.Password) %>
                <%: Html.PasswordFor(m => m.Password) %>
                <%: Html.ValidationMessageFor(m => m.Password) %>
            </div>
            <input type="submit" value="<%: Localization.LogOnSubmitButtonTitle %>" />
        </fieldset>
    <% } %>
</body>
</html>
