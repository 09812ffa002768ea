/*
 * Serves the TPMPS REST endpoints that register and configure the mobile print server, each
 * returning a ResponseModel serialized as XML. The work is delegated to singleton services
 * injected by the container. The license manager gates registration, the farm management service
 * reads and writes server and license-server settings, and the user management service
 * synchronizes users. RegisterServer uses the impersonation handle that Auth.Login put in the
 * session, falling back to IntPtr.Zero when there is none. Exceptions inside a method body become
 * ErrorMessage, but a failed role demand happens before the body runs.
 */
using Cyrarix.Common.Logging;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.DTOs.Extensions;
using Cyrarix.Common.Enums;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using Cyrarix.CCSWeb.Common;
using System;
using System.Security.Permissions;
using System.ServiceModel.Activation;
using System.Web;
using System.Xml.Linq;

namespace CCSREST.Services
{
    /// <summary>
    /// Allowed compatibility mode is needed for HttpContext.Current.Session in RegisterServer.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class TPMPS : Interfaces.ITpmps
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IFarmManagementService farmManagementService;
        private readonly ILicenseManager licenseManager;
        private readonly IUserManagementService userManagementService;
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// All four dependencies are singletons, handed in by the container each time a transient
        /// TPMPS is created.
        /// </summary>
        public TPMPS(ILicenseManager licenseManager,
            IUserManagementService userManagementService,
            IConfigurationService configurationService,
            IFarmManagementService farmManagementService)
        {
            this.licenseManager = licenseManager;
            this.userManagementService = userManagementService;
            this.configurationService = configurationService;
            this.farmManagementService = farmManagementService;
        }

        [System.ServiceModel.Web.WebInvoke(Method = "GET",
            UriTemplate = "/DalroTo/RegisterServer?EMail={EMail}&ExternalUrl={ExternalUrl}&Step={Step}",
            ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
            BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Bare)]
        [PrincipalPermission(SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement RegisterServer(string EMail, string ExternalUrl, int Step)
        {
            logger.Trace("RegisterServer ... entering");
            logger.Trace($"EMail: '{EMail}', ExternalUrl: '{ExternalUrl}', Step: '{Step}'");

            var response = new ResponseModel();
            try
            {
                // Only the three license types listed below allow registration; any other type
                // throws, and its message is returned as ErrorMessage.
                var type = licenseManager.GetLicenseInfo().LicenseType;
                switch (type)
                {
                    case LicenseType.DalroToNetworkServerPremium:
                    case LicenseType.DalroToNetworkServerPerUser:
                    case LicenseType.CyrarixDalroTo:
                        break;
                    default:
                        throw new Exception("To use Mobile Session Print, you will need a DalroTo Engine Premium License.");
                }
                var model = new MobileServerModel();
                model.ExternalUrl = ExternalUrl;
                model.EMail = EMail;
                model.Step = Step;
                // Takes the token handle stored by Auth.Login from the session. If none is there,
                // as when impersonation is off, IntPtr.Zero is passed.
                var handle = (IntPtr)(HttpContext.Current.Session["CCSUserHandle"] ?? IntPtr.Zero);
                // The multi-tenancy setting and the handle are combined into one model for
                // TpmpsRegistration.
                var configModel = new MultiTenancyConfigModel(configurationService.MainConfiguration.UserConfig.MultiTenancy, handle);
                var result = farmManagementService.TpmpsRegistration(model, configModel);
                // The registration result is returned as its ToString text.
                response.Value = result.ToString();
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                // Success is set only here; on the success path the envelope keeps whatever value
                // ResponseModel starts with.
                response.Success = false;
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("RegisterServer ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                    UriTemplate = "/DalroTo/SetUserActivationMode?ActivationMode={ActivationMode}",
                    ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
                    BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Bare)]
        public XElement SetUserActivationMode(int ActivationMode)
        {
            logger.Trace("SetUserActivationMode ... entering");
            logger.Trace($"ActivationMode: '{ActivationMode}'");

            var response = new ResponseModel();
            try
            {
                // Reads the current license-server settings, changes only UserActivationMode and
                // writes the whole model back.
                var model = farmManagementService.GetLicenseServerSettings();

                // The integer is compared with the enum values. A value matching Automatic or
                // Manual selects that mode; any other value sets Success to false and an error
                // message.
                if (ActivationMode == (int)UserAuthenticationModi.Automatic) 
                {
                    model.UserActivationMode = UserAuthenticationModi.Automatic;
                    response.Success = true;
                    response.Value = "UserActivationMode set to Automatic.";
                }
                else if (ActivationMode == (int)UserAuthenticationModi.Manual) 
                {
                    model.UserActivationMode = UserAuthenticationModi.Manual;
                    response.Success = true;
                    response.Value = "UserActivationMode set to Manual.";
                }
                else {
                    response.Success = false;
                    response.ErrorMessage = "Wrong Parameter supplied!";
                }

                // This write runs in every branch; with an unrecognized value, the model is saved
                // exactly as it was read.
                farmManagementService.SetLicenseServerSettings(model);
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                // Clears any success text already set, so a failed write does not report a mode
                // change.
                response.Value = string.Empty;
                response.Success = false;
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("SetUserActivationMode ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                    UriTemplate = "/DalroTo/RegistrationState",
                    ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
                    BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Bare)]
        public XElement RegistrationState()
        {
            logger.Trace("RegistrationState ... entering");

            var response = new ResponseModel();
            try
            {
                // A null model means no mobile server is recorded, and the envelope is returned
                // with no Value.
                var mobileServerModel = farmManagementService.GetMobileServerModel();
                if (mobileServerModel != null)
                {
                    var serverResult = mobileServerModel.ToDto();
                    // The DTO is serialized to XML and placed in Value as text, so clients must
                    // parse Value as a second XML document.
                    response.Value = XMLConverter.ToXElement(serverResult).ToString();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("RegistrationState ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                    UriTemplate = "/DalroTo/SynchronizeToTPNS",
                    ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
                    BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Bare)]
        [PrincipalPermission(SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement SynchronizeToTPNS()
        {
            logger.Trace("SynchronizeToTPNS ... entering");

            var response = new ResponseModel();
            try
            {
                // Synchronizes users through the user management service; success is reported with
                // fixed text.
                userManagementService.TpnsSyncUsers();
                response.Value = "TPNSSyncUsers succeeded.";
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("SynchronizeToTPNS ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }

        [System.ServiceModel.Web.WebInvoke(Method = "GET",
                    UriTemplate = "DalroTo/MobileServerConfig?CBRoot={CBRoot}",
                    ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
                    BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Bare)]
        [PrincipalPermission(SecurityAction.Demand, Role = "DalroTo Configuration Admins")]
        public XElement MobileServerConfig(string CBRoot)
        {
            logger.Trace("MobileServerConfig ... entering");
            logger.Trace($"CBRoot: '{CBRoot}'");

            var response = new ResponseModel();
            try
            {
                // CBRoot is passed on exactly as it came from the query string, with no check
                // here.
                farmManagementService.SetMobileServerCbRoot(CBRoot);
                response.Value = "SetMobileServerCBRoot succeeded.";
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("MobileServerConfig ... leaving");
            }

            return XMLConverter.ToXElement(response);
        }
    }
}
