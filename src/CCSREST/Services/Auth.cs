/*
 * Handles the login POST by reading a LogOnModel from the XML body. When impersonation is enabled
 * in the main configuration, it logs the user on to Windows and keeps the resulting token handle
 * in the ASP.NET session under CCSUserHandle, where TPMPS.RegisterServer later reads it. Failures
 * are caught and returned as ErrorMessage inside the XML response, so the call still yields a
 * normal envelope.
 */
using Cyrarix.Common.Logging;
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Helpers.Native;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.CCSWeb.Common;
using System;
using System.ServiceModel.Activation;
using System.Web;
using System.Xml.Linq;
using System.Web.Security;

namespace CCSREST.Services
{                               

    /// <summary>
    /// Allowed compatibility mode lets the service run with ASP.NET integration, which Login needs
    /// for HttpContext.Current and its session.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]                                           
    public class Auth : Interfaces.IAuth
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IConfigurationService configurationService;
        
        /// <summary>
        /// The container injects IConfigurationService, which is registered as a singleton.
        /// </summary>
        public Auth(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        [System.ServiceModel.Web.WebInvoke(Method = "POST",
                    UriTemplate = "/",            
                    RequestFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
                    ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml,
                    BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Bare)]
        public XElement Login(XElement logonmodel)
        {
            logger.Trace("Login) ... entering");
            var response = new ResponseModel();
            try
            {                             
                // A missing body or username is reported through ErrorMessage rather than as an
                // HTTP fault, because the catch below converts these exceptions.
                if (logonmodel == null)
                    throw new ArgumentNullException("logonmodel", "No credentials supplied.");

                var logOnModel = XMLConverter.FromXElement<LogOnModel>(logonmodel);
                var userName = logOnModel.Username;
                if (string.IsNullOrEmpty(userName))
                    throw new ArgumentNullException("userName", "No valid username supplied.");
                
                // if impersonation not active, we return a good response, because no ccs impersonation is necessary... 
                if (!configurationService.MainConfiguration.ImpersonationConfig.ImpersonationActive)
                {
                    // Returns the empty envelope at once: no Windows logon takes place and the
                    // session gets no handle. The finally block still runs.
                    return XMLConverter.ToXElement(response);    
                }

                // impersonation active
                var domainName = logOnModel.Domainname;
                if (string.IsNullOrEmpty(domainName))
                    throw new Exception("Impersonation active, but no valid domainname supplied!");

                if (string.IsNullOrEmpty(logOnModel.Password))
                    throw new Exception("Impersonation active, but no password supplied!");
                
                logger.Info("Logon as user '" + userName + "' from domain '" + domainName + "' to get the handle for Impersonation.");

                IntPtr userHandle;
                // The password arrives encrypted and is decrypted with CCSTripleDes before it is
                // passed to LogonUser and to the membership check.
                var password = CCSTripleDes.Decrypt(logOnModel.Password);
                var domainUser = userName + "@" + domainName;
                var ccsMembershipProv = new CCSMembershipProvider();
                // Requests a batch logon with the default provider; on success, userHandle holds
                // the Windows token handle.
                var result = Advapi32.LogonUser(
                    userName,                   
                    domainName,                
                    password,               
                    Advapi32.LogonType.LOGON32_LOGON_BATCH,         
                    Advapi32.ProviderType.LOGON32_PROVIDER_DEFAULT,
                    out userHandle);

                if (result == false)
                {
                    logger.Error("User '" + userName + "' cannot be logged on for impersonation !");
                    throw new Exception("cannot be logged on for impersonation !");
                }
                else
                {
                    logger.Trace(string.Format("CCSUserHandle : {0}", userHandle));
                    if (HttpContext.Current != null)
                    {
                        // The handle is added to the session before the membership check of
                        // user@domain runs.
                        HttpContext.Current.Session.Add("CCSUserHandle", userHandle);
                        if (!ccsMembershipProv.ValidateUser(domainUser, password))
                        {
                            throw new Exception("cannot be logged on for impersonation !");
                        }
                    }
                    else
                    {
                        // Without an HTTP context nothing is stored and no exception is thrown, so
                        // the response carries no error.
                        logger.Error("Impersonation is active, but no current httpContext is available!");
                        // this should not happen...
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                response.ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex);
            }
            finally
            {
                logger.Trace("Login ... leaving");
            }
            return XMLConverter.ToXElement(response);
        }

    }
}
