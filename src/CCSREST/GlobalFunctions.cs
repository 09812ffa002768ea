/*
 * Shared helpers for the REST services. One checks that the current caller is a user known to
 * CCSMembershipProvider; the other turns an exception into the message text placed in response
 * envelopes.
 */
using System;
using System.Linq;
using System.Web;
using System.Net.NetworkInformation;
using System.Security.Principal;
using Cyrarix.Common;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.CCSWeb.Common;

namespace CCSREST
{
    public class GlobalFunctions
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Normalizes the caller's name to the user@domain form and asks CCSMembershipProvider to
        /// validate it. The system account is accepted without that check. A failed validation
        /// throws UnauthorizedAccessException, which callers must let propagate or translate.
        /// </summary>
        public static void CheckAuth()
        {
            logger.Trace("CheckAuth ... entering");
            var identity = HttpContext.Current.User.Identity as WindowsIdentity;
            if (identity != null && identity.IsSystem)
            {
                logger.Trace("IsSystemAccount = true!");
                return;
            }
            
            var userName = HttpContext.Current.User.Identity.Name;
            var envDomain = string.Empty;
            if (!userName.Contains("@") && !userName.Contains('\\'))
            {
                logger.Info("Username doesn't contain the domain name. Add the local environment domain to username.");
                envDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                logger.InfoFormat("Environment domain name is: '{0}'.", envDomain);

                logger.InfoFormat("Old user: '{0}'.", userName);
                userName = userName +'@' + envDomain;
                logger.InfoFormat("New user: '{0}'.", userName);                
            }
            else if (userName.Contains('\\'))
            {
                if (userName.Contains('@'))
                {
                    var atPos = userName.IndexOf('@');
                    userName = userName.Substring(0, atPos);
                }

                var slashPos = userName.IndexOf('\\');  // position of slash
                envDomain = userName.Substring(0, slashPos);
                logger.InfoFormat("Domain name (parsed from username) is: '{0}'.", envDomain);   
                
                slashPos = 1 + slashPos; 
                logger.InfoFormat("Old user: '{0}'.", userName);
                userName = userName.Substring(slashPos, userName.Length - slashPos);
                userName = userName + '@' + envDomain;
                logger.InfoFormat("New user: '{0}'.", userName);
            }
            else if (userName.Contains("@"))
            {
                // get the domainname from username
                var atPos = userName.IndexOf('@');
                atPos = 1 + atPos; 
                envDomain = userName.Substring(atPos, userName.Length-atPos);
                logger.InfoFormat("Domain name (parsed from username) is: '{0}'.", envDomain);    
            }
            
            // check if user is valid
            var membershipProvider = new CCSMembershipProvider();
            // The normalized name is validated with an empty password; a false result rejects the
            // caller.
            if (!membershipProvider.ValidateUser(userName, string.Empty))
            {
                throw new UnauthorizedAccessException();
            }
            
            logger.Trace("CheckAuth ... leaving");
        }

        /// <summary>
        /// The message a response carries for an exception: a CCS exception's own message,
        /// otherwise the exception's message with those of its inner exceptions.
        /// </summary>
        public static string FillErrorMessageByException(Exception exception)
        {
            var resultModel = new ResultModel();
            Core.FillResultModelByExceptionEx(resultModel, exception, false);
            return string.IsNullOrEmpty(resultModel.ErrorMessage) ? Core.GetExceptionMessage(exception, true) : resultModel.ErrorMessage;
        }
    }
}
