/*
 * Carries one user to the clients: identity and directory names, the DalroTo, mobile print and
 * Active Directory flags, blocked and deletion markers, and synchronisation status. Properties are
 * settable and there is no logic, so the values are exactly what the filling code assigns. Each
 * date is nullable, so an unset time stays distinct from any real time.
 */
using System;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.ViewModels
{
    /// <summary>
    /// A user as the clients show it; EnabledTime is null when not set.
    /// </summary>
    public class UserViewModel
    {
        public string SecurityIdentifier { get; set; }
        public string UserID { get; set; }
        public string DisplayName { get; set; }
        public string LogonName { get; set; }
        public string EmailAddress { get; set; }
        public string SamAccountName { get; set; }
        public string UserPrincipalName { get; set; }
        public string DistinguishedName { get; set; }
        public string AdditionalInformation { get; set; }
        public bool EnabledDalroTo { get; set; }
        public bool EnabledMobilePrint { get; set; }
        public bool EnabledActiveDirectory { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsMarkedForDeletion { get; set; }
        public DateTime? EnabledTime { get; set; }
        public DateTime? StatusDate { get; set; }
        public UserSyncStatus UserSyncStatus { get; set; }
        public DateTime? UserSyncTime { get; set; }
    }
}
