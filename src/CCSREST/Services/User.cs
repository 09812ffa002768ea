/*
 * Exposes user management as XML-over-HTTP endpoints: long-running import, remove and update jobs,
 * a directory sync, licence usage, per-user settings and a paged user list. Import, remove and
 * update each follow the same sequence: a Start call creates a worker object in a static field,
 * callers poll GetProgress, may Cancel, and finish with GetResults, which also syncs the Cclucs
 * store. Because the worker fields are static, every instance and every caller shares the job
 * started last. Most endpoints read the caller's handle from the ASP.NET session, pair it with the
 * multi-tenancy configuration, and resolve ids containing '@' or '\' to SIDs first. Failures are
 * caught and returned as ResponseModel.ErrorMessage rather than as faults, with the few exceptions
 * noted below.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.DTOs.Extensions;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Threading;
using Cyrarix.Common.ViewModels;
using Cyrarix.Common.ViewModels.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Management.User;

namespace CCSREST.Services
{
    /// <summary>
    /// HttpContext.Current and its Session, which most endpoints read, are only populated when the
    /// host runs in ASP.NET compatibility mode; Allowed permits that mode but does not force it.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class User : Interfaces.IUser
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Static, so a Start call from any session replaces the job that the progress, cancel and
        /// results endpoints of every other caller see.
        /// </summary>
        private static ThreadedImport threadedImport;
        /// <summary>
        /// Kept next to threadedImport so later calls can check IsFaulted, since the import runs on
        /// a thread-pool task that no request awaits.
        /// </summary>
        private static Task threadedImportTask;
        private static ThreadedRemove threadedRemove;
        private static ThreadedUndoRemove threadedUndoRemove;
        private static ThreadedUpdate threadedUpdate;

        /// <summary>
        /// The injected services are held for the lifetime of the instance; the constructor only
        /// stores them and does no work.
        /// </summary>
        private readonly IFarmManagementService farmManagementService;
        private readonly ILicenseManager licenseManager;
        private readonly IRepository repository;
        private readonly IUserManagementService userManagementService;
        private readonly IConfigurationService configurationService;

        public User(ILicenseManager licenseManager, IRepository repository, IUserManagementService userManagementService, IConfigurationService configurationService, IFarmManagementService farmManagementService)
        {
            this.licenseManager = licenseManager;
            this.repository = repository;
            this.userManagementService = userManagementService;
            this.configurationService = configurationService;
            this.farmManagementService = farmManagementService;
        }

        /// <summary>
        /// Parses the id list, resolves UPN and SAM ids to SIDs, and starts the import on the
        /// thread pool, returning before it finishes. For example, three ids of which one UPN
        /// cannot be resolved give the value "Initialized_2", because unresolved ids are dropped
        /// before counting.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/DalroTo", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement ImportTPUsers_Start(XElement xmlUserIdList)
        {
            logger.Trace("ImportTPUsers_Start ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                UsersImportModel usersImportModel = XMLConverter.FromXElement<UsersImportModel>(xmlUserIdList);
                var userIds = usersImportModel.UserIds;
                // A missing session entry becomes handle 0. The cast unboxes, so a stored value
                // must be a boxed nint or the cast throws into the catch below.
                nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
                var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);

                // ConvertUpnToSid drops ids it cannot resolve, so userIds may be shorter than the
                // posted list from here on.
                userIds = ConvertUpnToSid(userIds, multiTenancyConfig);

                threadedImport = new ThreadedImport(userManagementService, licenseManager);
                // CancellationToken.None is passed because cancelling goes through
                // threadedImport.Cancel, not through a token.
                threadedImportTask = Task.Run(() => threadedImport.Start(userIds, usersImportModel.Disabled, multiTenancyConfig, CancellationToken.None));

                // Fetch the status after initialization. threadedImport.Start() is an async method, 
                // but is not awaitable due to the DalroTo API calls within the method. hence any 
                // exception coming from DalroTo API will be bubbled here.
                if (threadedImportTask != null && threadedImportTask.IsCompleted && threadedImportTask.IsFaulted)
                {
                    // Task.Run returns at once, so this branch only sees a fault that has already
                    // happened. The throw leaves the loop on the first inner exception, and the
                    // outer catch turns it into ErrorMessage.
                    logger.Error("Failed to start import.");
                    foreach (Exception ex in threadedImportTask.Exception?.InnerExceptions)
                    {
                        throw ex;
                    }
                }

                // The count is taken after conversion, so it is the number of SIDs handed to the
                // import, not the number posted.
                response.Value = $"Initialized_{userIds.Length}";
            }
            catch (Exception ex)
            {
                // Value stays unset on failure, so the response carries only ErrorMessage.
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("ImportTPUsers_Start ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Needs no role, unlike the Start call. Reports the import's progress, 100 for a faulted
        /// task, or 0 before any import has started in this process.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/ImportProgress", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement ImportTPUsers_GetProgress()
        {
            ResponseModel response = new ResponseModel();
            try
            {
                if (threadedImportTask != null && threadedImportTask.IsCompleted && threadedImportTask.IsFaulted)
                {
                    // The task might be faulted and throw an exception that we can't catch.
                    logger.Trace("Threaded import faulted -> skipping to full progress.");
                    // Reporting 100 here leaves the actual fault to ImportTPUsers_GetResults,
                    // which rethrows it as an ErrorMessage.
                    response.Value = 100;
                }
                else if (threadedImport != null)
                {
                    response.Value = threadedImport.GetProgress();
                }
                else
                {
                    response.Value = 0;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }

            return XMLConverter.ToXElement(response);
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "/DalroTo/ImportProgress", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement ImportTPUsers_Cancel()
        {
            logger.Trace("ImportTPUsers_Cancel ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                // A no-op when no import has been started, and it acts on whichever import was
                // started last by any caller.
                threadedImport?.Cancel();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("ImportTPUsers_Cancel ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Returns the import results as an XML string inside Value, then syncs the Cclucs store. A
        /// faulted import is rethrown into ErrorMessage before any result is read.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/ImportResults", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement ImportTPUsers_GetResults()
        {
            logger.Trace("ImportTPUsers_GetResults ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                // Check if the ThreadedImport faulted and throw the exception if so, since its
                // fault can't be caught where the task runs.
                if (threadedImportTask != null && threadedImportTask.IsCompleted && threadedImportTask.IsFaulted)
                {
                    // React if ThreadedImport faulted.
                    logger.Warn("Import failed. Generating exception for error handling.");
                    foreach (Exception ex in threadedImportTask.Exception?.InnerExceptions)
                    {
                        throw ex;
                    }
                }

                // Before any import, this returns an empty response with neither Value nor
                // ErrorMessage, and the store sync is skipped.
                if (threadedImport == null)
                {
                    return XMLConverter.ToXElement(response);
                }
                UserImportResultModel userImportResult = threadedImport.GetResults();
                response.Value = XMLConverter.ToXElement(userImportResult).ToString();
                // Task.Run starts the async sync on a pool thread with no request context, so
                // blocking on Wait here does not stop its continuations from running. A sync
                // failure arrives as an AggregateException after Value is set, so the response can
                // carry both.
                Task.Run(() => repository.CclucsStore.SyncCclucsAsync()).Wait();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("ImportTPUsers_GetResults ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Starts a removal, or undoes one when the model's Undo flag is set, then syncs the Cclucs
        /// store. Ids go through the same SID conversion as the import, and the value is
        /// "Initialized" without a count.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "/DalroTo", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement RemoveTPUsers_Start(XElement xmlUserIdList)
        {
            logger.Trace("RemoveTPUsers_Start ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                UsersRemoveModel removeModel = XMLConverter.FromXElement<UsersRemoveModel>(xmlUserIdList);
                string[] userIds = removeModel.UserIds;
                nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
                var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);

                userIds = ConvertUpnToSid(userIds, multiTenancyConfig);

                if (removeModel.Undo)
                {
                    // Cleared because RemoveTPUsers_GetProgress checks threadedRemove first; an
                    // earlier remove job left here would hide the undo job's progress. It also
                    // means RemoveTPUsers_GetResults returns no Value after an undo.
                    threadedRemove = null;
                    threadedUndoRemove = new ThreadedUndoRemove(userManagementService);
                    // The undo worker gets the raw session handle, while the remove worker below
                    // gets the multi-tenancy configuration.
                    threadedUndoRemove.Start(userIds, sessionHandle);
                }
                else
                {
                    threadedRemove = new ThreadedRemove(userManagementService);
                    threadedRemove.Start(userIds, multiTenancyConfig);
                    // Runs straight after Start in the same request, so it follows whatever Start
                    // has done by the time it returns.
                    userManagementService.CleanUpMarkedForRemovalUsers();
                }

                // Runs after either branch, with the same non-blocking-context pattern as the
                // import results.
                Task.Run(() => repository.CclucsStore.SyncCclucsAsync()).Wait();

                response.Value = "Initialized";
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("RemoveTPUsers_Start ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/RemoveProgress", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement RemoveTPUsers_GetProgress()
        {
            logger.Trace("RemoveTPUsers_GetProgress ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                // The order matters: a remove job takes precedence over an undo job, which is why
                // the undo branch of RemoveTPUsers_Start clears threadedRemove.
                if (threadedRemove != null)
                {
                    response.Value = threadedRemove.GetProgress();
                }
                else if (threadedUndoRemove != null)
                {
                    response.Value = threadedUndoRemove.GetProgress();
                }
                else
                {
                    response.Value = 0;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("RemoveTPUsers_GetProgress ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "/DalroTo/RemoveProgress", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement RemoveTPUsers_Cancel()
        {
            logger.Trace("RemoveTPUsers_Cancel ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                // Both workers are cancelled when both exist, because a remove start does not
                // clear threadedUndoRemove.
                if (threadedRemove != null)
                {
                    threadedRemove.Cancel();
                }

                if (threadedUndoRemove != null)
                {
                    threadedUndoRemove.Cancel();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("RemoveTPUsers_Cancel ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/RemoveResults", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement RemoveTPUsers_GetResults()
        {
            logger.Trace("RemoveTPUsers_GetResults ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                // Only remove jobs produce results here; after an undo, Value stays empty. The
                // store sync below runs either way.
                if (threadedRemove != null)
                {
                    UserImportResultModel removeResult = threadedRemove.GetResults();
                    response.Value = XMLConverter.ToXElement(removeResult).ToString();
                }

                Task.Run(() => repository.CclucsStore.SyncCclucsAsync()).Wait();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("RemoveTPUsers_GetResults ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Starts a settings update for a list of users on the thread pool and returns
        /// "Initialized" at once. Id resolution runs while impersonating the logged-on user.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/DalroTo", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement UpdateTPUsers_Start(XElement xmlUpdateTPUserModel)
        {
            logger.Trace("UpdateTPUsers_Start ... entering");

            ResponseModel response = new ResponseModel();
            WindowsImpersonationContext context = null;
            // These two lines run outside the try block, so a session or configuration failure
            // surfaces as a service fault instead of an ErrorMessage.
            nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
            var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);
            try
            {
                // The context is undone in finally even if impersonation threw, in which case
                // UnImpersonate receives null.
                context = UserImpersonation.ImpersonateAsLogedOnUser(sessionHandle);

                userManagementService.CleanUpMarkedForRemovalUsers();

                UpdateUserModelDto updateTPUserModel = XMLConverter.FromXElement<UpdateUserModelDto>(xmlUpdateTPUserModel);

                // Ids are replaced in place in the model's array. GetUserSid returns an empty
                // string when a lookup fails, so an unresolved id becomes empty here rather than
                // being dropped as in ConvertUpnToSid.
                for (int i = 0; i < updateTPUserModel.UserIds.Length; i++)
                {
                    if (updateTPUserModel.UserIds[i].Contains('@') || updateTPUserModel.UserIds[i].Contains('\\'))
                    {
                        try
                        {
                            var sid = GetUserSid(updateTPUserModel.UserIds[i], multiTenancyConfig);
                            updateTPUserModel.UserIds[i] = sid;
                        }
                        catch (Exception)
                        {
                            // Ignore the userid while retrieving the sid.
                        }
                    }
                }

                threadedUpdate = new ThreadedUpdate(userManagementService);
                // The task is not stored, so unlike the import no fault check is possible;
                // progress and results come only from threadedUpdate.
                Task.Run(() => threadedUpdate.StartAsync(updateTPUserModel.UserIds, updateTPUserModel.SettingsModel, sessionHandle));

                response.Value = "Initialized";
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                UserImpersonation.UnImpersonate(context);
                logger.Trace("UpdateTPUsers_Start ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Reports the update's progress, or 0 before any update has started in this process.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/UpdateProgress", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement UpdateTPUsers_GetProgress()
        {
            logger.Trace("UpdateTPUsers_GetProgress ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                if (threadedUpdate != null)
                {
                    response.Value = threadedUpdate.GetProgress();
                }
                else
                {
                    response.Value = 0;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("UpdateTPUsers_GetProgress ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Cancels the last update started by any caller; a no-op if none.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "/DalroTo/UpdateProgress", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement UpdateTPUsers_Cancel()
        {
            logger.Trace("UpdateTPUsers_Cancel ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                if (threadedUpdate != null)
                {
                    threadedUpdate.Cancel();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("UpdateTPUsers_Cancel ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Returns the update results as an XML string, then syncs the Cclucs store even when no
        /// update exists, in which case only the sync runs.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/UpdateResults", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement UpdateTPUsers_GetResults()
        {
            logger.Trace("UpdateTPUsers_GetResults ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                if (threadedUpdate != null)
                {
                    UserUpdateResultModel userUpdateResult = threadedUpdate.GetResults();
                    response.Value = XMLConverter.ToXElement(userUpdateResult).ToString();
                }
                Task.Run(() => repository.CclucsStore.SyncCclucsAsync()).Wait();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("UpdateTPUsers_GetResults ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Synchronises the directory users with AD and returns the stored sync protocol
        /// HTML-encoded. The call blocks until the sync finishes.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/DalroTo/SyncAD", ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement SyncTPUsers(XElement xElement)
        {
            logger.Trace("SyncTPUsers ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                UserSyncOptionsDto userSyncModel = XMLConverter.FromXElement<UserSyncOptionsDto>(xElement);

                // Cleared before the sync so that the sync does not start from cached user data.
                userManagementService.ResetCache();

                nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
                var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);

                // The two branches differ only in the farm method called: this one also syncs mail
                // addresses. Both block on Result, which wraps a sync failure in an
                // AggregateException for the catch.
                if (userSyncModel.SyncMailAddresses)
                {
                    // No cancellation support.
                    // Reason: Could result in half updated data. 
                    AdSyncProtocolModel protocol = Task.Run(() => farmManagementService.SyncAdLdsWithAdAsyncAndEmailsAdress(userSyncModel.RemoveDisabledUsers, multiTenancyConfig, CancellationToken.None)).Result;
                    // The stored last protocol is returned, not the one the sync just produced;
                    // only the IsNew flag is copied from the new run.
                    AdSyncProtocolModel lastSyncProtocol = farmManagementService.GetLastSyncProtocoll();
                    // Dates are converted to local strings before the conversion to DTO, so the
                    // serialized protocol carries the converted strings.
                    lastSyncProtocol.ConvertUserDatesToLocalString();
                    lastSyncProtocol.IsNew = protocol.IsNew;
                    // The XML is HTML-encoded so it travels as text inside Value, as the
                    // GetTPUsers summary describes for its page.
                    response.Value = HttpUtility.HtmlEncode(XMLConverter.ConvertObjectToXmlString(lastSyncProtocol.ToDto()));
                }
                else
                {
                    // Same handling as the mail branch, without syncing mail addresses.
                    AdSyncProtocolModel protocol = Task.Run(() => farmManagementService.SyncAdLdsWithAdAsync(userSyncModel.RemoveDisabledUsers, multiTenancyConfig, CancellationToken.None)).Result;
                    AdSyncProtocolModel lastSyncProtocol = farmManagementService.GetLastSyncProtocoll();
                    lastSyncProtocol.ConvertUserDatesToLocalString();
                    lastSyncProtocol.IsNew = protocol.IsNew;
                    response.Value = HttpUtility.HtmlEncode(XMLConverter.ConvertObjectToXmlString(lastSyncProtocol.ToDto()));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("SyncTPUsers ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Returns the current licence usage as an XML string. Needs no role.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/License", ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement GetTPLicenseInfo()
        {
            logger.Trace("GetTPLicenseInfo ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                // Both calls run before GetLicenseUsage, so usage is read after pending removals
                // are cleaned up and the manager's cache is cleared.
                userManagementService.CleanUpMarkedForRemovalUsers();

                licenseManager.ResetCache();

                LicenseModelDto licenseModel = licenseManager.GetLicenseUsage().ToDto();

                response.Value = XMLConverter.ConvertObjectToXmlString(licenseModel);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("GetTPLicenseInfo ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Returns one user's settings by SID, UPN or SAM name. Needs no role.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/DalroTo/Settings?sid={sid}", ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement GetSettings(string sid)
        {
            logger.Trace("GetSettings ... entering");

            ResponseModel response = new ResponseModel();
            // These lines run outside the try block, so a failure here surfaces as a service
            // fault instead of an ErrorMessage.
            nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
            var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);

            // This call also sits outside any try, so its failure is a service fault as well.
            userManagementService.CleanUpMarkedForRemovalUsers();

            //Convert UPN to SID
            if (sid.Contains('@') || sid.Contains('\\'))
            {
                logger.Trace("Convert UPN or SAM to sid...");
                WindowsImpersonationContext context = null;
                try
                {
                    context = UserImpersonation.ImpersonateAsLogedOnUser(sessionHandle);

                    // GetUserSid catches lookup errors itself and returns an empty string, so this
                    // catch mostly covers impersonation failures, which leave sid as given.
                    sid = GetUserSid(sid, multiTenancyConfig);
                }
                catch (Exception ex)
                {
                    logger.ErrorException(string.Empty, ex);
                }
                finally
                {
                    UserImpersonation.UnImpersonate(context);
                }
            }

            try
            {
                // An unknown SID gives an empty list, leaving both Value and ErrorMessage unset.
                List<DalroToSettingsModel> userSettingsList = userManagementService.GetSettings(new string[] { sid });

                if (userSettingsList.Count > 0)
                {
                    DalroToSettingsModelDto userSettings = userSettingsList[0].ToDto();
                    response.Value = XMLConverter.ToXElement(userSettings).ToString();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("GetSettings ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// Changes a user's enabled state, mobile print state or e-mail address, touching only
        /// fields present in the request. Resolves a UPN or SAM name first while impersonating the
        /// logged-on user.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/DalroTo/Settings?sid={sid}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement SetSettings(string sid, XElement dalroToSettingsModel)
        {
            logger.Trace("SetSettings ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
                var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);
                SetUserSettingsDto newSettings = XMLConverter.FromXElement<SetUserSettingsDto>(dalroToSettingsModel);

                //Convert UPN to SID
                if (sid.Contains('@') || sid.Contains('\\'))
                {
                    logger.Trace("Convert UPN or SAM to sid...");
                    WindowsImpersonationContext context = null;
                    try
                    {
                        context = UserImpersonation.ImpersonateAsLogedOnUser(sessionHandle);

                        string resolvedSid;
                        // Resolved inline rather than through GetUserSid, so a failed lookup
                        // throws into the catch below and leaves sid as given instead of empty.
                        if (sid.Contains('@'))
                        {
                            resolvedSid = userManagementService.GetUserPrincipalByUserPrincipalName(sid, multiTenancyConfig).SecurityIdentifier;
                        }
                        else
                        {
                            resolvedSid = userManagementService.GetUserPrincipalBySamAccountName(sid, multiTenancyConfig).SecurityIdentifier;
                        }
                        logger.TraceFormat("User {0} - {1} ", sid, resolvedSid);
                        sid = resolvedSid;
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(string.Empty, ex);
                    }
                    finally
                    {
                        UserImpersonation.UnImpersonate(context);
                    }
                }

                // The existing settings are loaded first so that fields missing from the request
                // keep their stored values.
                DalroToSettingsModel userSettings = userManagementService.GetSettings(new string[] { sid }).FirstOrDefault();

                if (userSettings == null)
                {
                    // Success is set to false here, in the catch and for a failed result; the
                    // other endpoints report failure only through ErrorMessage.
                    response.Success = false;
                    response.ErrorMessage = $"User not found '{sid}'";
                    return XMLConverter.ToXElement(response);
                }

                // Only fetch changed properties.
                if (newSettings.Enabled != null)
                {
                    userSettings.UserEnabled = newSettings.Enabled.Value;
                }
                if (newSettings.MobilePrintEnabled != null)
                {
                    userSettings.UserMobilePrintEnabled = newSettings.MobilePrintEnabled.Value;
                }
                // Whitespace or empty input keeps the stored address, so an address cannot be
                // cleared through this call.
                if (!string.IsNullOrWhiteSpace(newSettings.EMail))
                {
                    userSettings.EmailAddress = newSettings.EMail;
                }

                // Checked on the merged settings, not the request alone. For example, a stored
                // user with both flags true receiving only Enabled=false keeps mobile print true
                // and is rejected here.
                if (!userSettings.UserEnabled && userSettings.UserMobilePrintEnabled)
                {
                    throw new Exception("Mobile Session Print could not be enabled, because the user is disabled.");
                }

                // One SID is passed, so only the first result is read; a null entry counts as
                // success.
                List<CcsUserOperationResult> results = userManagementService.SetSettings(new string[] { sid }, userSettings, null!, sessionHandle);

                if (results[0] != null && !results[0].Success)
                {
                    response.Success = false;
                    response.ErrorMessage = results[0].ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.Success = false;
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("SetSettings ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// One page of users for Get-TPUser. The state filters go into the AD LDS query, so the
        /// page and its counts take only matching users. The page is returned HTML-encoded, as
        /// the client decodes it before parsing.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/DalroTo/GetTPUsers", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        public XElement GetTPUsers(XElement xmlUserFilter)
        {
            // The user filter from UserFilterModel is wrapped in an LDAP AND with the state
            // clauses. With IsEnabled=true and IsBlocked=false the filter becomes
            // (&BASE(enabled)(!(blocked))); with no state filters it stays (&BASE), which matches
            // the same users as BASE.
            logger.Trace("GetTPUsers ... entering");

            ResponseModel response = new ResponseModel();
            try
            {
                GetUserFilterModel filter = XMLConverter.FromXElement<GetUserFilterModel>(xmlUserFilter);
                nint sessionHandle = (nint)(HttpContext.Current.Session["CCSUserHandle"] ?? (nint)0);
                var multiTenancyConfig = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, sessionHandle);

                var userFilterModel = new UserFilterModel(string.Empty, null);
                userFilterModel.AnalyzeFilter();
                userFilterModel.AdamFilter = $"(&{userFilterModel.AdamFilter}{GetUserStateFilter(filter)})";

                // The page index and size go straight to the service, and the counts below come
                // from its result, so they already reflect the state filter.
                PagedDataModel<UserDomainModel> users = userManagementService.GetUsers(filter.PageIndex, filter.ItemsPerPage, userFilterModel, multiTenancyConfig);
                // Domain users are mapped to view models, and the paging fields are copied
                // unchanged.
                var page = new PagedDataModel<UserViewModel>
                {
                    Data = users.Data.Select(user => user.ToViewModel()).ToList(),
                    PageIndex = users.PageIndex,
                    PagesCount = users.PagesCount,
                    TotalCount = users.TotalCount
                };
                response.Value = HttpUtility.HtmlEncode(XMLConverter.ConvertObjectToXmlString(page));
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("GetTPUsers ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

        /// <summary>
        /// The AD LDS filter for the user states asked for. A user is blocked while its seat is,
        /// that is for 28 days after it was enabled (as the user entry's IsBlocked); enabled users
        /// are under-licensed while the licence server reports users enabled without licences.
        /// </summary>
        private string GetUserStateFilter(GetUserFilterModel filter)
        {
            // The enabled clause matches entries whose DalroTo attribute is TRUE.
            string enabled = $"({ActiveDirectoryUserProperties.DalroTo}=TRUE)";
            // The cut-off is 28 days before now in UTC, written as LDAP generalized time: fourteen
            // digits followed by ".0Z".
            string blocked = $"({ActiveDirectoryUserProperties.DalroToTime}>={DateTime.UtcNow.AddDays(-28):yyyyMMddHHmmss}.0Z)";
            string stateFilter = string.Empty;
            if (filter.IsEnabled != null)
            {
                // A false value negates the clause, so IsEnabled=false matches every entry not set
                // to TRUE, including entries without the attribute.
                stateFilter += filter.IsEnabled.Value ? enabled : $"(!{enabled})";
            }
            if (filter.IsBlocked != null)
            {
                stateFilter += filter.IsBlocked.Value ? blocked : $"(!{blocked})";
            }
            if (filter.Underlicensed)
            {
                // With the licence flag set this adds the enabled clause, so every enabled user is
                // listed. Otherwise "(!(objectClass=*))" matches nothing, because every LDAP entry
                // has an objectClass. IsEnabled=false combined with the flag gives
                // (!(enabled))(enabled), which also matches nothing.
                stateFilter += licenseManager.GetLicenseUsage().UserActivatedButNoLicenses ? enabled : "(!(objectClass=*))";
            }
            return stateFilter;
        }

        /// <summary>
        /// Passes through ids without '@' or '\' as SIDs and resolves the rest. Ids whose lookup
        /// returns an empty string are dropped, so the result can be shorter than the input: a SID,
        /// a resolvable UPN and an unresolvable SAM name give two entries.
        /// </summary>
        private string[] ConvertUpnToSid(IEnumerable<string> userIds, MultiTenancyConfigModel multiTenancyConfig)
        {
            List<string> sids = new List<string>();
            foreach (var userId in userIds)
            {
                // If the users are already sids
                if (!userId.Contains('@') && !userId.Contains('\\'))
                {
                    sids.Add(userId);
                    continue;
                }

                logger.Trace("Convert UPN or SAM to sid...");
                string sid = GetUserSid(userId, multiTenancyConfig);
                if (!string.IsNullOrEmpty(sid))
                {
                    sids.Add(sid);
                }
            }

            return sids.ToArray();
        }

        /// <summary>
        /// Ids containing '@' are looked up as UPNs; any other id goes to the SAM lookup, which
        /// callers use only for ids containing '\'. Any exception, including a null principal
        /// failing on SecurityIdentifier, is logged and turned into an empty string.
        /// </summary>
        private string GetUserSid(string userId, MultiTenancyConfigModel multiTenancyConfig)
        {
            string sid;
            try
            {
                if (userId.Contains('@'))
                {
                    sid = userManagementService.GetUserPrincipalByUserPrincipalName(userId, multiTenancyConfig).SecurityIdentifier;
                }
                else
                {
                    sid = userManagementService.GetUserPrincipalBySamAccountName(userId, multiTenancyConfig).SecurityIdentifier;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                sid = string.Empty;
            }

            // Logged at Info even on failure, where the SID part is empty.
            logger.Info($"User {userId} - {sid} ");
            return sid;
        }
    }
}
