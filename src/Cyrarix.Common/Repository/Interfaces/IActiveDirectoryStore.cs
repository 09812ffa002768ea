/*
 * Declares Active Directory lookups: the domains for a multi-tenancy configuration, the user SIDs
 * under a group path, found directly or recursively, and a single user principal found by SID,
 * user principal name or sAMAccountName. It also declares a cache reset.
 */
using Cyrarix.Common.Models;
using Cyrarix.Common.Services.Models;
using System.Collections.Generic;
using Cyrarix.Common.Repository.Interfaces;
using DomainModel = Cyrarix.Common.Models.DomainModel;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface IActiveDirectoryStore
    {
        IEnumerable<DomainModel> GetDomains(MultiTenancyConfigModel multiTenancyConfig);
        void ResetCache();
        IEnumerable<string> GetUserSidByGroupPath(string groupPath, MultiTenancyConfigModel multiTenancyConfig);
        /// <summary>
        /// Differs from GetUserSidByGroupPath by its plural name and by taking no configuration.
        /// </summary>
        IEnumerable<string> GetUserSidsByGroupPath(string groupPath);
        IEnumerable<string> GetUserSidByGroupPathRecursive(string groupPath, MultiTenancyConfigModel multiTenancyConfig);

        UserPrincipalModel GetUserPrincipalBySid(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig);
        UserPrincipalModel GetUserPrincipalByUserPrincipalName(string userPrincipalName, MultiTenancyConfigModel multiTenancyConfig);
        UserPrincipalModel GetUserPrincipalBySamAccountName(string samAccountName, MultiTenancyConfigModel multiTenancyConfig);
    }
}
