/*
 * Holds one AD LDS user's identity, DalroTo flags, blocking and sync state as plain settable
 * properties; nothing here checks them.
 */
using System;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// A user of the AD LDS store.
    /// </summary>
    public class UserDomainModel
    {
        /// <summary>
        /// The extensions pass this on as the DTO's UserID and in ToIdList.
        /// </summary>
        public string SecurityIdentifier { get; set; }
        public string UserID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string LogonName { get; set; }
        public string EmailAddress { get; set; }
        public string SamAccountName { get; set; }
        public string UserPrincipalName { get; set; }
        public string DistinguishedName { get; set; }
        public string AdditionalInformation { get; set; }
        public string CbRoot { get; set; }
        /// <summary>
        /// Sent as UserEnabled; EnabledMobilePrint is sent as UserMobilePrintEnabled.
        /// </summary>
        public bool EnabledDalroTo { get; set; }
        public bool EnabledMobilePrint { get; set; }
        public bool EnabledActiveDirectory { get; set; }

        /// <summary>
        /// The licence stays taken until BlockedUntil.
        /// </summary>
        public bool IsBlocked { get; set; }

        public bool IsMarkedForDeletion { get; set; }
        public DateTime EnabledTime { get; set; }
        public DateTime? BlockedUntil { get; set; }
        /// <summary>
        /// ToAdSyncUser turns a null value into default(DateTime).
        /// </summary>
        public DateTime? StatusDate { get; set; }
        public UserSyncStatus UserSyncStatus { get; set; }
        public DateTime? UserSyncTime { get; set; }
    }
}
