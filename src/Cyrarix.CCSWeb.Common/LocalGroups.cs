/*
 * Static helpers for Windows account names and local group checks: reshaping user names, testing
 * the session user's group membership and looking up groups on the local machine.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Cyrarix.Common.Logging;

namespace Cyrarix.CCSWeb.Common
{
    public class LocalGroups
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public static string ConvertNameWithSlashes(string userName)
        {
            if (userName.Count(x => x == '\\' || x == '/') > 0)
            {
                var splittedUser = userName.Split('\\', '/').ToList();
                var usernameOnly = splittedUser.Last();
                splittedUser.RemoveAt(splittedUser.Count - 1);
                splittedUser.Reverse();

                userName = usernameOnly + "@" + string.Join(".", splittedUser.ToArray());
                logger.Trace(".... ConvertNameWithSlashes...done: " + userName);
            }
            return userName;
        }

        /// <summary>
        /// Converts the username with slashes to domain\username
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static String ConvertNameToDownLevelLogonName(string username)
        {
            return username.Replace("/", "\\");
        }

        public static bool UserIsInGroup(String @group)
        {
            logger.Trace("UserIsInGroup...");
            try
            {
                // The identity comes from the token handle stored in session under CCSUserHandle,
                // not from any user name; a missing session or entry throws inside the try and
                // ends as false.
                using (WindowsIdentity currentUser = new WindowsIdentity((IntPtr)HttpContext.Current.Session["CCSUserHandle"]))
                {
                    WindowsPrincipal userCheck = new WindowsPrincipal(currentUser);
                    return userCheck.IsInRole(@group);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(string.Empty, ex);
                return false;
            }
        }

        public static GroupPrincipal GetGroup(String sGroupName)
        {
            PrincipalContext machineContext = GetPrincipalContext();
            // Searches the local machine's accounts; FindByIdentity returns null when no group
            // matches.
            return GroupPrincipal.FindByIdentity(machineContext, sGroupName);
        }

        public static PrincipalContext GetPrincipalContext()
        {
            return new PrincipalContext(ContextType.Machine);
        }

        private static string GetDomainName(string dn)
        {
            // Returns the value of the first part that starts with DC, upper-cased:
            // "CN=x,DC=corp,DC=net" gives "CORP"; with no such part, an empty string.
            var arrPath = dn.Split(char.Parse(","));
            foreach (string str in arrPath)
            {
                if (str.StartsWith("DC", StringComparison.Ordinal))
                {
                    return str.ToUpper().Replace("DC=", "");
                }
            }
            return string.Empty;
        }
    }
}
