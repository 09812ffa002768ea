/*
 * Answers ASP.NET role checks by mapping each role name to a string of local groups and asking a
 * CCSUserRole built from it whether the user belongs. Defaults map the two configuration groups to
 * themselves and four controller roles onto them. Initialize lets the provider's configuration
 * override or add mappings and then builds the roles once through LoadUserRoles. All lookups
 * ignore case. Role changes through the provider are refused.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Security;
using Cyrarix.Common.Logging;

namespace Cyrarix.CCSWeb.Common
{
    /// <summary>
    /// Role provider of the web applications (the default role provider in web.config).
    /// Each role is a set of local groups (see <see cref="CCSUserRole"/>): the DalroTo configuration
    /// groups themselves and the roles the controllers demand.
    /// A role's groups can be set in the provider's configuration, e.g. ServerAdmin="Group A,Group B".
    /// </summary>
    public class CCSUserRoleProvider : RoleProvider
    {
        // The local groups' names as CCSMembershipProvider checks them.
        private const string dalrotoConfigurationAdmins = "dalroto configuration admins";
        /// <summary>
        /// Also the group behind the ReadOnly role.
        /// </summary>
        private const string dalrotoConfigurationUsers = "dalroto configuration users";

        /// <summary>
        /// Static, so it is shared by all provider instances.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Maps a role name to its group string, which is handed unchanged to CCSUserRole. Six
        /// roles by default; a config key of the same name replaces an entry rather than adding a
        /// duplicate, since the comparer ignores case.
        /// </summary>
        private readonly Dictionary<string, string> roleGroups = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { dalrotoConfigurationAdmins, dalrotoConfigurationAdmins },
            { dalrotoConfigurationUsers, dalrotoConfigurationUsers },
            { "ServerAdmin", dalrotoConfigurationAdmins },
            { "UserAdmin", dalrotoConfigurationAdmins },
            { "AppAdmin", dalrotoConfigurationAdmins },
            { "ReadOnly", dalrotoConfigurationUsers },
        };

        /// <summary>
        /// Empty until LoadUserRoles runs, so every check answers false or empty before Initialize.
        /// </summary>
        private Dictionary<string, CCSUserRole> userRoles = new Dictionary<string, CCSUserRole>(StringComparer.OrdinalIgnoreCase);

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            logger.Trace("Initialize CCSUserRoleProvider...");
            if (config != null)
            {
                // Removed after reading, so the role loop below does not turn applicationName into
                // a role.
                ApplicationName = config["applicationName"];
                config.Remove("applicationName");
            }
            base.Initialize(name, config);

            if (config != null)
            {
                // Every other key becomes a role mapping. Example: ServerAdmin="Group A" replaces
                // the default group for ServerAdmin, and an unknown key adds a new role.
                foreach (string roleName in config.AllKeys.Where(k => k != "name" && k != "description"))
                {
                    roleGroups[roleName] = config[roleName];
                }
            }
            // Must follow the config loop, or overrides would not reach the built roles.
            LoadUserRoles();
            logger.Info("Initialize CCSUserRoleProvider done.");
        }

        /// <summary>
        /// (Re)builds the roles from their configured groups.
        /// </summary>
        public void LoadUserRoles()
        {
            logger.Trace("LoadUserRoles...");
            // Replaces the whole dictionary in one assignment rather than changing it in place.
            userRoles = roleGroups.ToDictionary(r => r.Key, r => new CCSUserRole(r.Value), StringComparer.OrdinalIgnoreCase);
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            logger.TraceFormat("IsUserInRole... '{0}' in '{1}'", username, roleName);
            CCSUserRole role;
            // The null check comes first because a dictionary lookup with a null key throws. An
            // unknown role gives false.
            return roleName != null && userRoles.TryGetValue(roleName, out role) && role.ContainsUser(username);
        }

        public override string[] GetRolesForUser(string username)
        {
            logger.Trace("GetRolesForUser...");
            // Example with the defaults: a user CCSUserRole reports as in the admins group gets
            // four names back: that group, ServerAdmin, UserAdmin and AppAdmin.
            return userRoles.Where(r => r.Value.ContainsUser(username)).Select(r => r.Key).ToArray();
        }

        public override bool RoleExists(string roleName)
        {
            return roleName != null && userRoles.ContainsKey(roleName);
        }

        public override string[] GetAllRoles()
        {
            // By default this is the two group names plus the four controller roles.
            return userRoles.Keys.ToArray();
        }

        public override string[] GetUsersInRole(string roleName)
        {
            CCSUserRole role;
            // A null user list from the role becomes an empty array.
            return userRoles.TryGetValue(roleName, out role) ? role.Users ?? new string[0] : new string[0];
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            CCSUserRole role;
            return userRoles.TryGetValue(roleName, out role) ? role.GetUsersByName(usernameToMatch) ?? new string[0] : new string[0];
        }

        public override void CreateRole(string roleName)
        {
            // Membership is changed in the local groups themselves, not through this provider.
            throw new NotSupportedException("The roles are the configured local groups.");
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotSupportedException("The roles are the configured local groups.");
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException("The roles are the configured local groups.");
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException("The roles are the configured local groups.");
        }
    }
}
