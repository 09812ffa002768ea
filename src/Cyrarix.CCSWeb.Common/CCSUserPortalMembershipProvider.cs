using System.Security.Principal;
using System.Web.Security;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Enums;
using static Enums;
using Cyrarix.Common.Services.Interfaces;

namespace Cyrarix.CCSWeb.Common
{
    public class CCSUserPortalMembershipProvider : ActiveDirectoryMembershipProvider
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IRepository repository;

        public CCSUserPortalMembershipProvider(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Validates whether a user is in the domain and whether it is already in the 
        /// tp ccs main database.
        /// </summary>
        /// <param name="username">The username to check</param>
        /// <returns>True or false</returns>
        public bool ValidateUser(string username)
        {
            LogOnState logonState;
            return ValidateUser(username, null, true, out logonState);
        }

        /// <summary>
        /// Validates whether a user is in the domain and whether it is already in the 
        /// tp ccs main database.
        /// </summary>
        /// <param name="username">The username to check</param>
        /// <param name="logonStateReply">The resulting logon state of the user</param>
        /// <returns>True or false</returns>
        public bool ValidateUser(string username, out LogOnState logonStateReply)
        {
            return ValidateUser(username, null, true, out logonStateReply);
        }

        /// <summary>
        /// Validates whether a user is allowed to log on to the ccs user portal web page.
        /// This is done by validating the password and whether the username is in the main database
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="logonStateReply">The resulting logon state of the user</param>
        /// <returns>True or false</returns>
        public bool ValidateUser(string username, string password, out LogOnState logonStateReply)
        {
            return ValidateUser(username, password, false, out logonStateReply);
        }

        /// <summary>
        /// Validates whether a user is allowed to log on to the ccs user portal web page.
        /// This is done by validating the password and whether the username is in the tp ccs main database.
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="withoutAuth">No authentication is wanted ?</param>
        /// <param name="logonStateReply">The resulting logon state of the user</param>
        /// <returns>True or false</returns>
        public bool ValidateUser(string username, string password, bool withoutAuth, out LogOnState logonStateReply)
        {
            logonStateReply = LogOnState.UnknownState;
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            if (!withoutAuth)
            {
                // Authentifiziere User Password:
                if (!Native.CheckUsernameAndPassword(username, password))
                {
                    return false;
                }
            }

            // Get windows sid of user / group
            var account = new NTAccount(username);
            string usersid;
            try
            {
                var sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                usersid = sid.ToString();
            }
            catch (IdentityNotMappedException)
            {
                usersid = null;
            }

            if (string.IsNullOrEmpty(usersid))
            {
                logger.Error("Domain user sid was not found.");
                return false;
            }
            logger.Info("Get user template (group or default user template)...");

            // check ccsusers database ldap
            var userState = repository.UserStore.CheckUserState(usersid);
            if (userState != AdamUserState.NotFound)
            {
                logger.Info("User is already imported. Check whether its a ccs user or not.");
                if (userState == AdamUserState.DalroToUser)
                {
                    logger.Info("This user is a dalroto or personal printing user.");
                }
                else if (userState == AdamUserState.CCSUser)
                {
                    logger.Info("CCS User already imported.");
                }
                else
                {
                    logger.Info("User is disabled. Deny login.");
                    logonStateReply = LogOnState.LoginUnpossibleBecauseUserWasDeletedInAD;
                    return false;
                }
            }

            logonStateReply = LogOnState.LoginPossible;

            return true;
        }
    }
}
