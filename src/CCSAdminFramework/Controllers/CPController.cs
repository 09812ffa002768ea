/*
 * An ASP.NET MVC controller for the control panel: two actions render views and the rest answer
 * GET requests with JSON. Most endpoints delegate to the injected IModuleService. They wrap the
 * value in a ResultModel and, on an exception, log it and hand the model to
 * FillResultModelByException, so the client still gets a JSON response. Index and CPView instead
 * log and rethrow, leaving the error to the ASP.NET pipeline. The only state shared between
 * requests is the static logger; the service reference is fixed at construction.
 */
namespace CCSAdminFramework.Controllers
{
    using Cyrarix.Common;
    using Cyrarix.Common.Models;
    using CCSAdminFramework.Infrastructure;
    using Cyrarix.Common.Logging;
    using CCSAdminFramework.Models;
    using CCSAdminFramework.Services.Interfaces;

    using System.Reflection;
    using System.Web;
    using System;
    using System.Web.Mvc;

    public class CPController : Controller
    {
        /// <summary>
        /// Static, so one logger serves every controller instance and request.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Assigned once in the constructor and never replaced. Controllers are resolved through
        /// the kernel in WindsorControllerFactory, so the container supplies this argument.
        /// </summary>
        private readonly IModuleService moduleService;

        public CPController(IModuleService moduleService)
        {
            this.moduleService = moduleService;
        }

        /// <summary>
        /// Duration 0 with NoStore keeps the page out of the output cache and the browser store, so
        /// each request runs the action. The Authorize line lets in only users in one of the four
        /// listed roles.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        [Authorize(Roles = "ServerAdmin,UserAdmin,AppAdmin,ReadOnly")]
        public ActionResult Index()
        {
            logger.Trace("Index...");

            try
            {
                // The gadget data is loaded from the current HttpContext on every request and
                // passed straight to the view as its model.
                var cpExtendedFilesModel = this.moduleService.GetGadgets(this.HttpContext);
                return this.View(cpExtendedFilesModel);
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                // A bare throw keeps the original stack trace, and the error reaches the ASP.NET
                // error handling rather than a JSON body.
                throw;
            }
        }

        /// <summary>
        /// Unlike Index, the Authorize here lists no roles, so any authenticated user may open a
        /// control panel view.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        [Authorize]
        public ActionResult CPView(string cpAppId)
        {
            logger.Trace("CPView...");

            try
            {
                // An empty string is rejected the same way as null. The exception is caught below,
                // logged and rethrown.
                if (string.IsNullOrEmpty(cpAppId))
                {
                    throw new ArgumentNullException("cpAppId");
                }

                var cpExtendedFilesModel = this.moduleService.GetControlPanelView(cpAppId, this.HttpContext);
                // The view receives the id through ViewBag in addition to the model.
                this.ViewBag.CPAppId = cpAppId;
                return this.View(cpExtendedFilesModel);
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                throw;
            }
        }

        [Authorize]
        public JsonResult GetApp(string cpAppId)
        {
            logger.Trace("GetApp...");
            var resultModel = new ResultModel();

            try
            {
                var cpApp = this.moduleService.GetApplication(cpAppId);

                // A missing app is turned into a ConfigException carrying APP_NOT_FOUND and the
                // id. The catch below turns it into an error in the JSON result rather than an
                // HTTP failure.
                if (cpApp == null)
                {
                    logger.Error(string.Format("App '{0}' not found.", cpAppId));
                    throw new Cyrarix.Common.ExceptionHandling.ConfigException(
                        Cyrarix.Common.ExceptionHandling.ConfigException.ErrorCodes.APP_NOT_FOUND, new System.Collections.Generic.List<string>() { cpAppId });
                }

                resultModel.Value = cpApp;
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            // AllowGet is required because MVC refuses to send a JsonResult in answer to a GET
            // request by default.
            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetApps()
        {
            logger.Trace("GetApps...");
            var resultModel = new ResultModel();

            try
            {
                // This reads the Apps collection straight from the service's CPModel property and
                // adds no per-request filtering.
                resultModel.Value = this.moduleService.CPModel.Apps;
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetAspects(string cpAppId)
        {
            logger.Trace("GetAspects...");
            var resultModel = new ResultModel();

            try
            {
                resultModel.Value = this.moduleService.GetAspects(cpAppId);
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetGadgets()
        {
            logger.Trace("GetGadgets...");
            var resultModel = new ResultModel();

            try
            {
                resultModel.Value = this.moduleService.CPModel.Gadgets;
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// This action carries no Authorize attribute, so it adds no authentication check of its
        /// own.
        /// </summary>
        public JsonResult GetModules()
        {
            logger.Trace("GetModules...");
            var resultModel = new ResultModel();

            try
            {
                resultModel.Value = this.moduleService.GetModules();
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetConsoleType()
        {
            logger.Trace("GetConsoleType...");
            var resultModel = new ResultModel();

            try
            {
                resultModel.Value = "tp";
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetPackageVersion()
        {
            logger.Trace("GetPackageVersion...");
            var resultModel = new ResultModel();

            try
            {
                resultModel.Value = this.moduleService.GetPackageVersion();
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetResourceData()
        {
            logger.Trace("GetResourceData...");
            var resultModel = new ResultModel();

            try
            {
                // GetExecutingAssembly is the assembly that contains this controller, so the
                // resource data comes from this web project.
                resultModel.Value = Cyrarix.Common.Core.GetResourceData(Assembly.GetExecutingAssembly());
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetSettings()
        {
            logger.Trace("GetSettings...");
            var resultModel = new ResultModel();

            try
            {
                resultModel.Value = this.moduleService.GetSettings();
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetUserRoles()
        {
            logger.Trace("GetUserRoles...");
            var resultModel = new ResultModel();

            try
            {
                // The current HttpContext is passed so the service can work out roles for the
                // requesting user.
                resultModel.Value = moduleService.GetUserRoles(this.HttpContext);
            }
            catch (Exception e)
            {
                logger.ErrorException(string.Empty, e);
                Cyrarix.Common.Core.FillResultModelByException(resultModel, e);
            }

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetVersion()
        {
            // The version is returned as is, without a ResultModel wrapper or a try/catch, so an
            // exception here propagates to the pipeline.
            return this.Json(Cyrarix.Common.Core.GetVersion(), JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult IsLoggedIn()
        {
            var resultModel = new ResultModel();
            // Authorize turns away unauthenticated requests before this line runs, so any request
            // that gets here sees true.
            resultModel.Value = this.Request.IsAuthenticated;

            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        [Authorize]
        public ActionResult RedirectToIndex()
        {
            logger.Trace("RedirectToIndex...");
            return this.View();
        }

        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        public ActionResult Versions()
        {
            logger.Trace("Versions...");
            return this.View();
        }


        /// <summary>
        /// Returns a fresh ResultModel with no Value assigned.
        /// </summary>
        [Authorize]
        [Obsolete]
        public JsonResult GetBesServerUrl()
        {
            logger.Trace("GetBesServerUrl...");
            var resultModel = new ResultModel();
            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Like GetBesServerUrl, this returns a fresh ResultModel with nothing assigned.
        /// </summary>
        [Authorize]
        public JsonResult GetCCSServerName()
        {
            logger.Trace("GetCCSServerName...");
            var resultModel = new ResultModel();
            return this.Json(resultModel, JsonRequestBehavior.AllowGet);
        }
    }

}
