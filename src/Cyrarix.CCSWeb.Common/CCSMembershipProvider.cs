/*
 * Extends the Active Directory membership provider so that a web logon succeeds only when the
 * session's Windows identity belongs to one of two local configuration groups and the password
 * passes a Windows logon check. ValidateUser rejects an empty username, then calls
 * ValidateUsername, which reloads roles through CCSUserRoleProvider and asks LocalGroups about
 * each group, and only after that checks the password with Native.CheckUsernameAndPassword. Group
 * membership is read from the token handle kept in session under CCSUserHandle, so without that
 * handle every logon is denied.
 */
using System;
using System.Web.Security;
using System.Collections.Specialized;
using Cyrarix.Common.Logging;
using System.Security.Principal;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;

namespace Cyrarix.CCSWeb.Common
{
    public class CCSMembershipProvider : ActiveDirectoryMembershipProvider
    {
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Group names passed to LocalGroups.UserIsInGroup; membership in either one is enough for
        /// access.
        /// </summary>
        private const string dalrotoConfigurationUsersLowercase = "dalroto configuration users";
        private const string dalrotoConfigurationAdminsLowercase = "dalroto configuration admins";

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public override void Initialize(string name, NameValueCollection config)
        {
            logger.Trace("Initialize CCSMembershipProvider...");
            // The base initialization runs inside an AdUtilsFlagsManager scope, which is disposed
            // as soon as it returns, even if it throws.
            using (new AdUtilsFlagsManager())
            {
                base.Initialize(name, config);
            }
            logger.Info("Initialize CCSMembershipProvider done.");
        }

        public override bool ValidateUser(string username, string password)
        {
            logger.Trace("ValidateUser...");

            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            // user must be in local group dalroto configuration users / admins to get access to the application
            if (!ValidateUsername(username, false))
            {
                return false;
            }

            // Authentifiziere User Password:
            logger.InfoFormat("User '{0}' found in DalroTo Configuration Group(s). Now trying to authenticate .. ", username);
            // A WindowsPasswordException for an expired or must-change password is not caught here
            // and reaches the caller; any other failed logon returns false.
            if (!Native.CheckUsernameAndPassword(username, password))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// validate username
        /// refresh user roles
        /// check membership in the local configuration groups
        /// </summary>
        /// <param name="username"></param>
        /// <param name="shouldBeServerAdmin"></param>
        /// <returns></returns>
        private bool ValidateUsername(string username, bool shouldBeServerAdmin)
        {
            logger.InfoFormat("ValidateUsername... shouldBeServerAdmin is '{0}'", shouldBeServerAdmin);

            logger.Info("Now refreshing roles by calling CCSUserRoleProvider.LoadUserRoles(): .. ");
            ((CCSUserRoleProvider)Roles.Provider).LoadUserRoles();

            bool foundInPrintingUsers = false;
            bool foundInPrintingAdmins = false;

            // user must be in local group dalroto configuration users / admins to get access to the application
            logger.InfoFormat(".. trying to get local group memberships of user: '{0}'.", username);
            try
            {
                // Both groups are checked even when the first matches, so each membership gets
                // logged; the username argument only feeds the log lines, because UserIsInGroup
                // tests the identity behind the session handle.
                if (LocalGroups.UserIsInGroup(dalrotoConfigurationAdminsLowercase))
                {
                    foundInPrintingAdmins = true;
                    logger.InfoFormat("... success: user '{0}' is member of DalroTo Configuration Group '{1}'!", username, dalrotoConfigurationAdminsLowercase);
                }

                if (LocalGroups.UserIsInGroup(dalrotoConfigurationUsersLowercase))
                {
                    foundInPrintingUsers = true;
                    logger.InfoFormat("... success: user '{0}' is member of DalroTo Configuration Group '{1}'!", username, dalrotoConfigurationUsersLowercase);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Could not determine membership in DalroTo configuration groups " +
                    "(DalroTo Configuration Admins / DalroTo Configuration Users) for user '{0}' which tried to log on.", username);
                logger.ErrorException(string.Empty, ex);
                // A failure while checking counts as not being a member, so the logon is denied
                // instead of failing with an exception.
                return false;
            }
            // user must be in local group dalroto configuration users and / or admins to get access to the application
            if (!foundInPrintingAdmins && !foundInPrintingUsers)
            {
                logger.WarnFormat("User '{0}' which tried to log on is not member of a DalroTo configuration group " +
                    "(DalroTo Configuration Admins / DalroTo Configuration Users).", username);
                return false;
            }

            return true;
        }
    }
}
