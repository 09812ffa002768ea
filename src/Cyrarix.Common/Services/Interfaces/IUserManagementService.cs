/*
 * Declares user management: Active Directory lookups of domains, principals, users, groups and
 * folders; imports of users, groups and OUs; paged reading, updating, adding and checking of
 * users; reading and writing settings; marking, removing, restoring and cleaning up users; licence
 * counts and a cache reset. Many calls take a MultiTenancyConfigModel and an HttpResponseBase, and
 * only one GetUsers overload makes the response optional.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Management.User;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Models.UserManagement;
using Cyrarix.Common.Services.Models;
using DomainModel = Cyrarix.Common.Models.DomainModel;
using Enums = global::Enums;
using System;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface IUserManagementService
    {
        /// <summary>
        /// These four take the same parameters as the matching IActiveDirectoryStore members.
        /// </summary>
        IEnumerable<DomainModel> GetDomains(MultiTenancyConfigModel multiTenancyConfig);
        UserPrincipalModel GetUserPrincipalBySid(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig);
        UserPrincipalModel GetUserPrincipalByUserPrincipalName(string userPrincipalName, MultiTenancyConfigModel multiTenancyConfig);
        UserPrincipalModel GetUserPrincipalBySamAccountName(string samAccountName, MultiTenancyConfigModel multiTenancyConfig);
        UserDomainModel GetUser(string securityIdentifier);
        ImportGroupResult ImportGroup(string groupPath, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        void UnlockUsers(string[] userIds);
        UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel> FindAdUser(AdSearchModel adSearchModel, bool loadAll, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        AdFolderListModel GetAdFolders(string path);
        /// <summary>
        /// Takes several folder paths at once; unlike FindAdUser it takes a filter string instead
        /// of an AdSearchModel, along with subfolder and groups-only flags and a maxCount.
        /// </summary>
        UsersAndGroupsDomainModelList<UsersAndGroupsDomainModel> GetAdUsersAndGroupsFromFolder(string[] adFolderPaths, string filter, HttpResponseBase httpResponseBase, bool searchInSubFolder, bool justGroups, int maxCount, MultiTenancyConfigModel multiTenancyConfig);
        IEnumerable<UserDomainModel> GetUsers();
        /// <summary>
        /// A call with four arguments binds to the overload below, because C# prefers a candidate
        /// that needs no default argument filled in. This overload is reached only by passing the
        /// response as a fifth argument.
        /// </summary>
        PagedDataModel<UserDomainModel> GetUsers(int pageIndex, int itemsPerPage, UserFilterModel userFilterModel, MultiTenancyConfigModel multiTenancyConfig, HttpResponseBase httpResponseBase = null);
        PagedDataModel<UserDomainModel> GetUsers(int pageIndex, int itemsPerPage, UserFilterModel userFilterModel, MultiTenancyConfigModel multiTenancyConfig);
        PagedDataModel<UserDomainModel> GetUsersAndNewEmails(int pageIndex, int itemsPerPage, UserFilterModel userFilterModel, MultiTenancyConfigModel multiTenancyConfig);
        UserDomainModel UpdateUserProperties(UserDomainModel userDomainModel, MultiTenancyConfigModel multiTenancyConfig);
        void AddUser(UserDomainModel user);
        /// <summary>
        /// Enums here is the global Enums type via the using alias, not the
        /// Cyrarix.Common.Services.Models.Enums namespace.
        /// </summary>
        bool CheckIfUserExists(string securityIdentifier, Enums.DeletionFlag deletionflag);
        IEnumerable<string> GetAllUserIDsFromAdLds();
        /// <summary>
        /// Returns a raw SearchResultCollection with the same optional filter and properties as
        /// IUserStore.GetUsersCollection, but with no sort property.
        /// </summary>
        System.DirectoryServices.SearchResultCollection GetUsersFromAdLds(string filter = null, List<string> requestedProperties = null);
        /// <summary>
        /// Returns a flag paired with a UserException instead of a single value, so callers read
        /// both items.
        /// </summary>
        Tuple<bool, UserException> UserMarkForRemoval(string securityIdentifier, MultiTenancyConfigModel multiTenancyConfig);
        void ToggleMarkForRemoval(string securityIdentifier, bool enable);
        void UpdateUser(UserDomainModel userDomainModel);
        IEnumerable<string> GetEnabledUserSidsFromAdLds();
        List<UserDomainModel> CleanUpMarkedForRemovalUsers();
        List<UserDomainModel> GetDisabledAdUsers(string[] userIds, MultiTenancyConfigModel multiTenancyConfig);
        MobileServerModel GetMobileServerModel();
        List<DalroToSettingsModel> GetSettings(string[] userIds);
        /// <summary>
        /// ImportGroupTp, ImportOuGroup and the ImportUsersTp pair take an addDisabled flag that
        /// ImportGroup lacks.
        /// </summary>
        ImportGroupResult ImportGroupTp(string groupPath, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        ImportGroupResult ImportOuGroup(string groupPathOu, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        List<CcsUserOperationResult> ImportUsersTp(string[] userIds, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        /// <summary>
        /// Task form of ImportUsersTp with identical parameters and the same result list type.
        /// </summary>
        Task<List<CcsUserOperationResult>> ImportUsersTpAsync(string[] userIds, bool addDisabled, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        List<UserDomainModel> MarkRemovedAdUsersAsDeleted(string[] userIds, HttpResponseBase httpResponseBase, MultiTenancyConfigModel multiTenancyConfig);
        /// <summary>
        /// Here the configuration comes before the response, the reverse of the order used by the
        /// import methods above.
        /// </summary>
        void RemoveUsers(string[] userIds, MultiTenancyConfigModel multiTenancyConfig, HttpResponseBase httpResponseBase);
        /// <summary>
        /// UndoRemoveUsers and SetSettings take a session handle as IntPtr and no multi-tenancy
        /// configuration.
        /// </summary>
        void UndoRemoveUsers(string[] userIds, System.IntPtr sessionHandle, HttpResponseBase httpResponseBase);
        List<CcsUserOperationResult> SetSettings(string[] entityIds, DalroToSettingsModel tpSettings, HttpResponseBase httpResponseBase, System.IntPtr sessionHandle);
        void TpnsSyncUsers();
        /// <summary>
        /// Returns the bool and the count as one tuple, whereas ILicenseManager.GetFreeLicenseCount
        /// gives the bool through an out parameter.
        /// </summary>
        System.Tuple<bool, int> GetFreeLicenseCount();
        AdSyncUser ValidateSyncUser(UserDomainModel userDomainModel, bool markForRemoval, MultiTenancyConfigModel multiTenancyConfig);
        void ResetCache();
    }
}
