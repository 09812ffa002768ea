/*
 * Serves the JSON and file endpoints of a management console. Each action logs a trace line,
 * builds a ResultModel, sometimes fills its Value from IFarmManagementService or Core, and returns
 * it as JSON. Exceptions are caught, logged and folded into the ResultModel through
 * Core.FillResultModelByException, so callers read errors from the JSON body rather than from an
 * HTTP error status. Event-log export takes two calls in order: ExportEventLogEntries writes
 * ArchivedEventLogs.zip into the temp folder, then ExportEventLogs sends that file back. The zip
 * path is fixed, so it is shared by every request and user. Many actions return a new ResultModel
 * without calling any service.
 */
namespace SolroTec.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.Eventing.Reader;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using System.Web.Mvc;

    using Cyrarix.CCSWeb.Common;
    using Cyrarix.Common;
    using Cyrarix.Common.ExceptionHandling;
    using Cyrarix.Common.Models;
    using Cyrarix.Common.Models.FarmManagement;
    using Cyrarix.Common.Services.Interfaces;

    using ICSharpCode.SharpZipLib.Zip;

    using Cyrarix.Common.Logging;

    /// <summary>
    /// Every action carries [Authorize] except GetADAMPasswordSettingAttributes and GetVersion,
    /// which anonymous callers can reach.
    /// </summary>
    public class CPController : Controller
    {
        /// <summary>
        /// Static, so one value is shared by every controller instance and every concurrent
        /// request.
        /// </summary>
        public static byte[] eventLogsByteData;

        public static List<EventLogEntriesModel> eventLogsList;

        /// <summary>
        /// One logger for the whole class; trace lines name the action so request flow can be
        /// followed in the log.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// The farm management service.
        /// </summary>
        private readonly IFarmManagementService farmManagementService;

        /// <summary>
        /// Controllers are resolved through the Castle kernel in WindsorControllerFactory, which
        /// supplies this service from the container.
        /// </summary>
        public CPController(IFarmManagementService farmManagementService)
        {
            this.farmManagementService = farmManagementService;
        }

        #region JsonResult Methods

        /// <summary>
        /// Value holds whatever the service returns; if the service throws, Value stays unset and
        /// the error fields are filled instead.
        /// </summary>
        [Authorize]
        public JsonResult GetEventLogSyncServiceConfig()
        {
            logger.Trace("GetEventLogSyncServiceConfig...");

            var result = new ResultModel();

            try
            {
                result.Value = this.farmManagementService.GetEventLogSyncServiceConfig();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            // AllowGet is needed because MVC's Json result throws on GET requests without it;
            // every action here uses it for the same reason.
            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Rebuilds the archive on every call. On success the JSON carries an empty ResultModel;
        /// the client then requests ExportEventLogs to download the zip.
        /// </summary>
        [Authorize]
        public JsonResult ExportEventLogEntries(List<EventLogEntriesModel> eventLogEntries)
        {
            logger.Trace("ExportEventLogEntries...");

            var result = new ResultModel();

            try
            {
                // The parameterless session targets the local machine, so only this server's logs
                // are exported.
                var session = new EventLogSession();
                var logNames = new[] { "CCS Management Console", "Cyrarix ActiveSync Proxy", "Cyrarix Server" };

                // Removing an earlier archive first keeps the zip limited to the logs exported by
                // this call.
                if (System.IO.File.Exists(Path.Combine(Path.GetTempPath(), "ArchivedEventLogs.zip")))
                {
                    System.IO.File.Delete(Path.Combine(Path.GetTempPath(), "ArchivedEventLogs.zip"));
                }

                var zip = ZipFile.Create(Path.Combine(Path.GetTempPath(), "ArchivedEventLogs.zip"));
                // Adds between BeginUpdate and CommitUpdate are queued and written to the archive
                // only when CommitUpdate runs.
                zip.BeginUpdate();

                foreach (var logName in logNames)
                {
                    // Any double space in the log name is removed to form the file name. The names
                    // listed here contain none, so each file is named exactly after its log, for
                    // example "Cyrarix Server.evtx".
                    var evtxFile = Path.Combine(Path.GetTempPath(), logName.Replace("  ", string.Empty) + ".evtx");

                    // A leftover .evtx from an earlier call is removed before the export writes a
                    // fresh one at the same path.
                    if (System.IO.File.Exists(evtxFile))
                    {
                        System.IO.File.Delete(evtxFile);
                    }

                    // Logs whose name is not registered as an event source are skipped without
                    // error, so the archive may hold fewer than three files, or none.
                    if (EventLog.SourceExists(logName))
                    {
                        // The "*" query selects every event, false means query errors are not
                        // tolerated, and messages are rendered in the current culture so the file
                        // can be read on another machine.
                        session.ExportLogAndMessages(logName, PathType.LogName, "*", evtxFile, false, CultureInfo.CurrentCulture);
                        logger.InfoFormat("zip path1:{0}", Path.GetTempPath());
                        logger.InfoFormat("zip path2:{0}", Path.Combine(Path.GetTempPath(), logNames[0].Replace("  ", string.Empty) + ".evtx"));
                        logger.InfoFormat("zip path3:{0}", Path.GetFileName(Path.Combine(Path.GetTempPath(), logNames[0].Replace("  ", string.Empty) + ".evtx")));
                        zip.Add(evtxFile);
                    }
                }

                // Commit writes the queued entries; Close releases the file handle so
                // ExportEventLogs can open the zip afterwards.
                zip.CommitUpdate();
                zip.Close();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }
            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the zip written by ExportEventLogEntries under the download name
        /// ArchivedEventLogs.zip.
        /// </summary>
        [Authorize]
        public FileResult ExportEventLogs()
        {
            logger.Trace("ExportEventLogs...");

            var result = new ResultModel();

            try
            {
                // The file is only opened when MVC executes the result after this method returns,
                // so a missing zip fails then, outside this try.
                return this.File(Path.Combine(Path.GetTempPath(), "ArchivedEventLogs.zip"), "application/zip", "ArchivedEventLogs.zip");
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return new FilePathResult(result.ErrorMessage, string.Empty);
        }

        /// <summary>
        /// Has no [Authorize] and returns a new ResultModel without calling any service.
        /// </summary>
        public JsonResult GetADAMPasswordSettingAttributes()
        {
            logger.Trace("GetADAMPasswordSettingAttributes...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The filter argument is not read. Each license server from the service becomes one entry
        /// typed CcsServer; no servers give an empty list.
        /// </summary>
        [Authorize]
        public JsonResult GetCyrarixServer(string filter)
        {
            logger.Trace("GetCyrarixServer...");

            var result = new ResultModel();

            try
            {
                var list = new List<FarmManagementServer>();

                foreach (var ls in this.farmManagementService.GetLicenseServer())
                {
                    list.Add(new FarmManagementServer()
                                 {
                                     ServerTyp = Cyrarix.Common.Enums.ServerTyp.CcsServer,
                                     Server = ls
                                 });
                }

                result.Value = list;
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetEventLogSourceEntries()
        {
            logger.Trace("GetEventLogSourceEntries...");

            var result = new ResultModel();

            try
            {
                result.Value = this.farmManagementService.GetEventLogSourceEntries();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetProxySettings()
        {
            logger.Trace("GetProxySettings...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passing this web assembly makes Core read the resources embedded in it.
        /// </summary>
        [Authorize]
        public JsonResult GetResourceData()
        {
            logger.Trace("GetResourceData...");

            var result = new ResultModel();

            try
            {
                result.Value = Core.GetResourceData(Assembly.GetExecutingAssembly());
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetSyncSvcStatus()
        {
            logger.Trace("GetSyncSvcStatus...");

            var result = new ResultModel();

            try
            {
                result.Value = this.farmManagementService.GetSyncSvcStatus();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns Core.GetVersion() directly, not wrapped in a ResultModel and with no try, so any
        /// exception reaches MVC's own error handling.
        /// </summary>
        public JsonResult GetVersion()
        {
            logger.Trace("GetVersion...");
            return this.Json(Core.GetVersion(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation, so values containing
        /// characters such as "&lt;" reach the model instead of being rejected.
        /// </summary>
        [Authorize]
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SetADAMPasswordSettingAttributes(AdamPasswordSettingModel aDAMPasswordSettingModel)
        {
            logger.Trace("SetADAMPasswordSettingAttributes...");

            var result = new ResultModel();

            // A null model returns the same empty result as success, so the client cannot tell the
            // two apart; only the log shows it.
            if (aDAMPasswordSettingModel == null)
            {
                logger.Info("aDAMPasswordSettingModel == null");
                return this.Json(result, JsonRequestBehavior.AllowGet);
            }

            try
            {
                this.farmManagementService.SetAdamPasswordSettingAttributes(aDAMPasswordSettingModel);
                // Value is set to null explicitly, so a successful reply carries a null value.
                result.Value = null;
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Both paths return the same empty result; the null branch only adds a log line.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult SetConnectionSettingAttributes(ConnectionSettingModel connectionSettingModel)
        {
            logger.Trace("SetConnectionSettingAttributes...");

            var result = new ResultModel();

            if (connectionSettingModel == null)
            {
                logger.Info("connectionSettingModel == null");
                return this.Json(result, JsonRequestBehavior.AllowGet);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region Enable, Disable Actions

        /// <summary>
        /// The status argument is not read by any of these actions; each returns a new ResultModel.
        /// </summary>
        [Authorize]
        public JsonResult ChangeCCAirPrintStatus(string status)
        {
            logger.Trace("ChangeCCAirPrintStatus...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult ChangeCCDbSyncSvcStatus(string status)
        {
            logger.Trace("ChangeCCDbSyncSvcStatus...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult ChangeCCEventLogSyncSvcStatus(string status)
        {
            logger.Trace("changeCCEventLogSyncSvcStatus...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult ChangeCCTPMailSrvStatus(string status)
        {
            logger.Trace("changeCCTPMailSrvStatus...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult ChangeCCTPPSrvStatus(string status)
        {
            logger.Trace("changeCCTPPSrvStatus...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region Copy Original Configuration

        /// <summary>
        /// These copy actions take only a service name or nothing, and each returns a new
        /// ResultModel without calling any service.
        /// </summary>
        [Authorize]
        public JsonResult CopyConfigurationFromPrimaryInstance(string publishingServiceName)
        {
            logger.Trace("CopyConfigurationFromPrimaryInstance...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyConfigurationToSecondaryInstances()
        {
            logger.Trace("CopyConfigurationToSecondaryInstances...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyConnectionSettingsConfigurationFromPrimaryInstance(string publishingServiceName)
        {
            logger.Trace("CopyConnectionSettingsConfigurationFromPrimaryInstance...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyConnectionSettingsConfigurationToSecondaryInstances()
        {
            // This trace line reads "CopyConfigurationToSecondaryInstances...", so log searches
            // for this action need that text.
            logger.Trace("CopyConfigurationToSecondaryInstances...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyCyrarixPasswordConfigurationFromPrimaryInstance(string publishingServiceName)
        {
            logger.Trace("CopyCyrarixPasswordConfigurationFromPrimaryInstance...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyCyrarixPasswordConfigurationToSecondaryInstances()
        {
            logger.Trace("CopyCyrarixPasswordConfigurationToSecondaryInstances...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyDataSynchronisationConfigurationFromPrimaryInstance(string publishingServiceName)
        {
            logger.Trace("CopyDataSynchronisationConfigurationFromPrimaryInstance...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyDataSynchronisationConfigurationToSecondaryInstances()
        {
            logger.Trace("CopyDataSynchronisationConfigurationToSecondaryInstances...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyMailSettingsConfigurationFromPrimaryInstance(string publishingServiceName)
        {
            logger.Trace("CopyMailSettingsConfigurationFromPrimaryInstance...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyMailSettingsConfigurationToSecondaryInstances()
        {
            logger.Trace("CopyMailSettingsConfigurationToSecondaryInstances...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyMDMSettingsConfigurationFromPrimaryInstance(string publishingServiceName)
        {
            logger.Trace("CopyMDMSettingsConfigurationFromPrimaryInstance...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult CopyMDMSettingsConfigurationToSecondaryInstances()
        {
            logger.Trace("CopyMDMSettingsConfigurationToSecondaryInstances...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion

        /// <summary>
        /// This trace line reads "GetEventLogEntries...", so in the log this action looks like
        /// GetEventLogEntries.
        /// </summary>
        [Authorize]
        public JsonResult DeleteEventLogEntries(string publishingServiceName, bool isPrimaryServer)
        {
            logger.Trace("GetEventLogEntries...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetConnectionSettingAttributes()
        {
            logger.Trace("GetConnectionSettingAttributes...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetDBSyncServiceConfig()
        {
            logger.Trace("GetDBSyncServiceConfig...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// MVC binds these from the request; if the bool or int value is missing, binding throws
        /// before the body runs, so no ResultModel is returned.
        /// </summary>
        [Authorize]
        public JsonResult GetEventLogEntries(
            string publishingServiceName,
            bool isPrimaryServer,
            string selectedModuleName,
            string selectedLevels,
            int selectedTimeCount,
            string selectedTimeRange)
        {
            logger.Trace("GetEventLogEntries...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetMDMProxySettings()
        {
            logger.Trace("GetMDMProxySettings...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetProxyAspectData()
        {
            logger.Trace("GetProxyAspectData...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        [Authorize]
        public JsonResult GetPublicSharingSettings()
        {
            logger.Trace("GetPublicSharingSettings...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Accepts POST only; the body returns a new ResultModel.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult InsertPublishingService(string publishingServiceName)
        {
            logger.Trace("InsertPublishingService...");

            var result = new ResultModel();

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        #region SetConfig Methods

        /// <summary>
        /// Checks the service account's user name and password through Native. A failed check
        /// becomes an AdException with CANT_VERIFY_IIS_USER in the result. On success, the empty
        /// result is returned and nothing else is saved.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult SetDBSyncServiceConfig(DBSyncServiceModel syncServiceModel)
        {
            logger.Trace("SetDBSyncServiceConfig...");

            var result = new ResultModel();

            try
            {
                // A null model throws here when its properties are read; the exception is caught
                // and reported like any other.
                if (!Native.CheckUsernameAndPassword(syncServiceModel.StartName, syncServiceModel.Password))
                {
                    throw new AdException(AdException.ErrorCodes.CANT_VERIFY_IIS_USER);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The order matters: the credentials must verify before the service stores the
        /// configuration, so a failed check leaves the stored configuration unchanged.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult SetEventLogSyncServiceConfig(EventLogSyncServiceModel syncServiceModel)
        {
            logger.Trace("SetEventLogSyncServiceConfig...");

            var result = new ResultModel();

            try
            {
                if (!Native.CheckUsernameAndPassword(syncServiceModel.StartName, syncServiceModel.Password))
                {
                    throw new AdException(AdException.ErrorCodes.CANT_VERIFY_IIS_USER);
                }

                this.farmManagementService.SetEventLogSyncServiceConfig(syncServiceModel);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The model is bound through JsonFilter for ProxySettingsModel. There is no [HttpPost], so
        /// GET requests also reach this action.
        /// </summary>
        [Authorize]
        [JsonFilter(JsonDataType = typeof(ProxySettingsModel))]
        public JsonResult SetProxySettings(ProxySettingsModel model)
        {
            logger.Trace("SetProxySettings...");

            var result = new ResultModel();

            try
            {
                // HTML entities in these values are decoded, for example "&amp;" becomes "&". A
                // null value stays null. A null model throws, and the exception is returned in the
                // result.
                model.ProxyTpccFileSrvUrl = HttpUtility.HtmlDecode(model.ProxyTpccFileSrvUrl);
                model.ProxyTpmsslCertThumbprint = HttpUtility.HtmlDecode(model.ProxyTpmsslCertThumbprint);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            // The decoded model is not returned; the reply holds only an empty result or the
            // error.
            return this.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// There is no [HttpPost]. A null model raises ArgumentNullException, which the catch turns
        /// into an error result; any other model gives an empty result.
        /// </summary>
        [Authorize]
        public JsonResult SetPublicSharingSettings(PublicSharingSettingModel model)
        {
            logger.Trace("SetPublicSharingSettings...");

            var result = new ResultModel();

            try
            {
                if (model == null)
                {
                    throw new ArgumentNullException("model");
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                Core.FillResultModelByException(result, ex);
            }

            return this.Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
