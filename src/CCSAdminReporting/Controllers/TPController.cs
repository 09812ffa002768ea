/*
 * Serves the admin console's JSON endpoints: clearing the license cache, recent event log errors,
 * the license type and evaluation flag, license usage, reusable licenses, the license server list
 * and subscription validity. The three services come in through the constructor. Each action calls
 * one or two of them, puts the outcome into a ResultModel or a subclass, and returns it as JSON.
 * Every action requires an authenticated user. Each action catches any exception, logs it and
 * passes it to Core.FillResultModelByException, so the client still receives a result object
 * instead of an unhandled exception.
 */
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using CCSAdminReporting.Services.Interfaces;
using Cyrarix.Common.Logging;
using CCSAdminReporting.ViewModel;
using CCSAdminReporting.ViewModel.Extensions;
using System;
using System.Linq;
using System.Web.Mvc;
using Core = Cyrarix.Common.Core;
using ResultModel = Cyrarix.Common.Models.ResultModel;

namespace CCSAdminReporting.Controllers
{
    public class TPController : Controller
    {
        private readonly IAdminReportingService adminReportingService;
        private readonly ILicenseManager licenseManager;
        private readonly IReportingService reportingService;

        /// <summary>
        /// WindsorControllerFactory supplies these services when it resolves the controller from
        /// the kernel.
        /// </summary>
        public TPController(IAdminReportingService adminReportingService, ILicenseManager licenseManager, IReportingService reportingService)
        {
            this.adminReportingService = adminReportingService;
            this.licenseManager = licenseManager;
            this.reportingService = reportingService;
        }

        /// <summary>
        /// The logger is static, so all controller instances share it.
        /// </summary>
        private static readonly Cyrarix.Common.Logging.ILog logger = Cyrarix.Common.Logging.LogProvider.GetCurrentClassLogger();

        #region Console Actions

        [Authorize]
        public JsonResult ClearLicenseCache()
        {
            logger.Trace("ClearLicenseCache ... entering");

            var result = new ResultModel();
            try
            {
                // Success is set only when the reset does not throw; otherwise Success keeps its
                // default and the catch block fills the result from the exception.
                licenseManager.ResetCache();
                result.Success = true;
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }
            finally
            {
                logger.Trace("ClearLicenseCache ... leaving");
            }
            // AllowGet is needed because MVC's JsonResult refuses GET requests without it, and
            // every action here returns its JSON this way.
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetEventLogEntries(string sortPropertyName, string sortDescription) {
            logger.Trace("GetEventLogEntries...");

            var result = new ResultModel();
            try
            {

                // The sort arguments are passed through unchanged, and the service's list becomes
                // the result value.
                result.Value = adminReportingService.GetLogEntries(sortPropertyName, sortDescription);
             

            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetLicenseTypes()
        {
            logger.Trace("GetLicenseTypes...");

            var result = new ResultModel();
            LicenseTypesOverviewViewModel licenseTypesOverviewViewModel = new LicenseTypesOverviewViewModel();

            try
            {
                // The type comes from the license info; the license list is checked below to set
                // the evaluation flag.
                licenseTypesOverviewViewModel.LicenseType = licenseManager.GetLicenseInfo().LicenseType;
                //set the flag if one license is not activated
                foreach (LicenseWmiModel licenseWmiModel in licenseManager.GetLicenseInfo().LicenseList)
                {
                    // With three licenses where the second is not activated, the flag turns true
                    // at the second and the loop stops. With an empty list or all licenses
                    // activated, it stays false.
                    if (!licenseWmiModel.Activated)
                    {
                        licenseTypesOverviewViewModel.IsInEvaluation = true;
                        break;
                    }
                }

                result.Value = licenseTypesOverviewViewModel;
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetLicenseUsageOverview()
        {
            logger.Trace("GetLicenseUsageOverview...");

            var result = new ResultModel();
            try
            {
                // The cache is reset first, so the usage returned is read after that reset.
                licenseManager.ResetCache();
                result.Value = licenseManager.GetLicenseUsage();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetNextReusableLicenses()
        {
            logger.Trace("GetNextReusableLicenses...");

            var result = new ResultModel();
            try
            {
                result.Value = licenseManager.GetNextReusableLicensesList();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetLicenseServerList()
        {
            logger.Trace("GetLicenseServerList ... entering");

            // This subclass of ResultModel starts with an empty ServerList, so a failed call still
            // serializes an empty list next to the error fields.
            var result = new LicenseServerListResultViewModel();

            try
            {
                // Hosts are ordered by most recent LastAccess first, and ToViewModels keeps that
                // order in the list it builds.
                result.ServerList = licenseManager.GetHostCacheModelList().OrderByDescending(x => x.LastAccess).ToViewModels();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetSubscriptionOverview()
        {
            logger.Trace("GetSubscriptionOverview...");

            var result = new ResultModel();
            try
            {

                // The validity object from the reporting service becomes the result value
                // unchanged.
                var subscriptionOverview = reportingService.GetValidity();
                result.Value = subscriptionOverview;
               
            }


            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

            #endregion

        }
    }
