/*
 * Answers readiness questions about the machine's domain membership, its trust with the domain,
 * whether it is a domain controller, and the current user's rights and directory record. Each
 * method is a standalone static check that logs its findings, catches any exception, logs the
 * message and reports false. CheckRelationship calls IsDomainController first, so a domain
 * controller skips the netdom call. IsUserPrincipalNameEmpty runs the user name through
 * EscapeLdapFilterValue before it builds its directory search.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;

namespace Installer.Common.System
{
    public class DomainValidation
    {
        #region [ Methods ]

        /// <summary>
        /// Checks to see if this server is a member of a domain
        /// </summary>
        /// <returns>True if in a domain, false if not</returns>
        public static bool CheckMembership()
        {
            try
            {
                // The DNS domain suffix from the IP configuration is used here, so a workgroup
                // machine with no suffix reports no membership.
                var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;

                if (string.IsNullOrEmpty(domain))
                {
                    Logging.LogInfo("Domain is empty");
                    return false;
                }

                Logging.LogInfo($"Domain: {domain}");

                return true;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks the relationship to see if this server can talk to the domain
        /// </summary>
        public static bool CheckRelationship()
        {
            try
            {

                // Return true if this server is a domain controller because a domain controller can't take part in a 
                // trusted relationship from the perspective of which netdom verify checks for.
                if (IsDomainController()) { return true; }

                // netdom.exe is launched from the system directory to verify the secure channel
                // between this machine and the domain taken from the same IP configuration.
                var phRelationship = new ProcessHandling(Environment.SystemDirectory,
                                            "netdom.exe",
                                            $"verify {Environment.MachineName} /Domain:{IPGlobalProperties.GetIPGlobalProperties().DomainName}",
                                            false,
                                            string.Empty,
                                            global::System.Diagnostics.ProcessWindowStyle.Hidden);

                // Only the process return value decides the result: zero counts as a verified
                // relationship, and the output parameters are discarded.
                return (phRelationship.LaunchAnExecutable(out _, out _, true, true, false, true) == 0);
            }
            catch (Exception ex)
            {
                Logging.LogError($"Verify trusted relationship failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Is this server a domain controller?
        /// </summary>
        public static bool IsDomainController()
        {
            try
            {
                using (var domain = Domain.GetComputerDomain())
                {
                    foreach (DomainController dc in domain.DomainControllers)
                    {
                        Logging.LogInfo($"Domain controller: {dc}");
                        // Controller names are fully qualified, so the machine name is joined to
                        // the domain name before a case-insensitive compare, e.g. "SRV01" in
                        // "corp.local" matches "srv01.corp.local".
                        if (dc.Name.Equals($"{Environment.MachineName}.{domain.Name}", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Logging.LogError($"Checking for Domain Controller failed: {ex.Message}");
            }

            return false;
        }

        ///<summary>
        /// Is this domain controller a server 2012 operating system? 
        /// </summary>
        /// <returns>
        /// true if is 2012 Server otherwise false
        /// </returns>
        public static bool IsDomainControllerServer2012()
        {
            try
            {
                // Only the first controller in the collection is inspected, and any OS string
                // containing "2012" matches, including "2012 R2"; an empty collection throws and
                // ends in false.
                if (Domain.GetComputerDomain().DomainControllers[0].OSVersion.Contains("2012"))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logging.LogError($"Checking if Domain Controller is 2012 failed: {ex.Message}");
                return false;
            }
        }
       

        /// <summary>
        /// check if user is domain admins
        /// </summary>
        public static bool IsCurrentUserDomainAdmin(string domainName = null)
        {
            try
            {
                if (string.IsNullOrEmpty(domainName))
                {
                    // With no name given, the fallback is the current user's domain rather than
                    // the computer's domain.
                    domainName = Domain.GetCurrentDomain().Name;
                    Logging.LogInfo($"DomainName is empty. Using Domain.GetCurrentDomain() with value {domainName}");
                }

                using (var entry = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)).GetDirectoryEntry())
                {
                    // The domain root's objectSid is the domain SID, and the Domain Admins group
                    // SID is derived from it, so the role check works without knowing the group's
                    // localized name.
                    var domainSID = new SecurityIdentifier((byte[])entry.Properties["objectSid"].Value, 0);
                    var domainAdminsSID = new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, domainSID);
                    // IsInRole tests the group SIDs in the running process's token, so a session
                    // that is not elevated may not report the group.
                    return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(domainAdminsSID);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        public static bool IsUserPrincipalNameEmpty()
        {
            try
            {
                var adLocation = Domain.GetComputerDomain();
                using (var entry = new DirectoryEntry(string.Format("LDAP://{0}", adLocation)))
                {
                    var searcher = new DirectorySearcher(entry);
                    // The name is escaped so that LDAP filter metacharacters in it are matched
                    // literally instead of changing the filter.
                    searcher.Filter = ($"(&(sAMAccountName={EscapeLdapFilterValue(Environment.UserName)}))");
                    var userObj = searcher.FindOne();
                    // True means the account was found and has no UserPrincipalName value; an
                    // account that is not found gives false.
                    return (userObj != null
                        && userObj.Properties["UserPrincipalName"].Count <= 0);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each LDAP filter special character becomes a backslash plus two hex digits, e.g. "a*b"
        /// becomes "a\2ab"; a null value yields an empty string.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            var sb = new StringBuilder();
            foreach (var ch in value ?? string.Empty)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
