namespace CCSAdminFramework.Controllers
{
    using CCSAdminFramework.Models;
    using CCSAdminFramework.Resources;
    using Cyrarix.Common.Logging;

    using System;
    using System.Web.Mvc;
    using System.Web.Security;

    /// <summary>
    /// The forms log-on page the [Authorize] actions send an anonymous caller to. The user is
    /// checked by the membership provider (CCSMembershipProvider in Web.config).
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
        /// A membership provider that fails (the Windows sign-in it needs is missing) refuses the
        /// log-on like wrong credentials; the failure is logged.
        /// </summary>
        private bool ValidateUser(LogOnModel model)
        {
            try
            {
                return Membership.ValidateUser(model.UserName, model.Password);
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                return false;
            }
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
