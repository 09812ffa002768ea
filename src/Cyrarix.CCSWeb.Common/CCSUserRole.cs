/*
 * Holds local group names parsed from a comma-separated string and answers whether the current
 * session's Windows identity belongs to any of them, through LocalGroups.UserIsInGroup.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using Cyrarix.Common.Logging;

namespace Cyrarix.CCSWeb.Common
{
    public class CCSUserRole
    {
        private readonly List<string> groupList = new List<string>();
        private readonly List<string> userList = new List<string>();

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public CCSUserRole(string users)
        {
            if (string.IsNullOrEmpty(users))
            {
                // no special operators; possibly only default operators;
                return;
            }

            logger.InfoFormat("CCSUserRole... (Constructor) mit param '{0}'...", users);

            // Empty entries are dropped but names are not trimmed, so "a, b" yields "a" and " b";
            // every entry goes to groupList.
            var sItems = users.Split(new[] { ",", }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string uAndG in sItems)
            {
                groupList.Add(uAndG);
            }
        }

        public string[] Users
        {
            get
            {
                if (userList.Count > 0)
                {
                    return userList.ToArray();
                }
                return null;
            }
        }

        public bool ContainsUser(string userName)
        {
            logger.Trace("ContainsUser...");

            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            // The first matching group returns true; with no groups parsed the loop is skipped and
            // the result is false. userName is only tested for emptiness and used in the log.
            foreach (string g in groupList)
            {
                if (LocalGroups.UserIsInGroup(g))
                {
                    logger.InfoFormat("User {0} is in Group {1}.", userName, g);
                    return true;
                }
            }
            logger.InfoFormat("User {0} is not in Group.", userName);
            return false;
        }

        public string[] GetUsersByName(string userNameToMatch)
        {
            return null;
        }
    }
}
