using System.Collections.Generic;
using Cyrarix.Common.Management.User;

namespace Cyrarix.Common.Models.UserManagement
{
    /// <summary>
    /// What to search Active Directory users by.
    /// </summary>
    public class AdSearchModel
    {
        public string UserPrincipalName { get; set; }
        public string EMailAddress { get; set; }
        public string DisplayName { get; set; }
        public string LogOnName { get; set; }
    }

    /// <summary>
    /// The folders (OUs, containers) below an Active Directory path.
    /// </summary>
    public class AdFolderListModel
    {
        public List<AdFolderModel> AdFolderModelList { get; set; } = new List<AdFolderModel>();
        public bool UsersInCurrentOU { get; set; }
        public string CurrentOUPath { get; set; }
    }

    public class AdFolderModel
    {
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// The outcome of importing a group's users.
    /// </summary>
    public class ImportGroupResult
    {
        public CcsUserOperationResult CcsGroupOperationResult { get; set; }
        public int SuccessfullyImportedUserCount { get; set; }
        public int FailedImportedUserCount { get; set; }
    }
}
