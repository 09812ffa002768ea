namespace CCSAdminFramework.Controllers
{
    using CCSAdminFramework.Models;
    using CCSAdminFramework.Resources;
    using Cyrarix.CCSWeb.Common;
    using Cyrarix.Common.Helpers.Native;
    using Cyrarix.Common.Logging;

    using System;
    using System.Web.Mvc;
    using System.Web.Security;

    /// <summary>
    /// The forms log-on page the [Authorize] actions send an anonymous caller to. The user is
    /// logged on to Windows, and its logon handle kept in the session for the membership and role
    /// checks (CCSMembershipProvider, CCSUserRoleProvider), as the REST service's Auth does.
    /// </summary>
    public class AccountController : Controller
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        public ActionResult LogOn()
        {
            logger.Trace("LogOn...");
            return this.View(new LogOnModel());
        }

        /// <summary>
        /// A model that fails validation (an empty user name or password) goes back to the page
        /// with its messages, before the membership provider is asked.
        /// </summary>
        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {
            logger.Trace("LogOn (post)...");

            if (this.ModelState.IsValid)
            {
                if (this.ValidateUser(model))
                {
                    FormsAuthentication.SetAuthCookie(model.UserName, false);
                    if (this.Url.IsLocalUrl(returnUrl))
                    {
                        return this.Redirect(returnUrl);
                    }

                    return this.RedirectToAction("Index", "CP");
                }

                logger.WarnFormat("Log-on of '{0}' refused.", model.UserName);
                this.ModelState.AddModelError(string.Empty, Localization.LogOnInvalidCredentialsError);
            }

            return this.View(model);
        }

        /// <summary>
        /// A user Windows does not log on is refused before the membership provider is asked.
        /// </summary>
        private bool ValidateUser(LogOnModel model)
        {
            IntPtr userHandle;
            var userName = LocalGroups.ConvertNameWithSlashes(model.UserName);
            if (!Advapi32.LogonUser(userName, null, model.Password, Advapi32.LogonType.LOGON32_LOGON_BATCH,
                Advapi32.ProviderType.LOGON32_PROVIDER_DEFAULT, out userHandle))
            {
                return false;
            }

            this.Session.Add("CCSUserHandle", userHandle);
            return new CCSMembershipProvider().ValidateUser(userName, model.Password);
        }

        public ActionResult LogOff()
        {
            logger.Trace("LogOff...");
            FormsAuthentication.SignOut();
            this.Session.Abandon();
            return this.RedirectToAction("Index", "CP");
        }
    }
}
