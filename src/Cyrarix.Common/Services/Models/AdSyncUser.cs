using System;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// One user's line in the AD sync protocol: its state in AD LDS and in Active Directory.
    /// Both states start as UnChanged.
    /// </summary>
    public class AdSyncUser
    {
        public AdSyncUser()
        {
            UserSyncStatus = UserSyncStatus.UnChanged;
            AdUserSyncStatus = UserSyncStatus.UnChanged;
        }

        public AdSyncUser(string displayName, string sid, string additionalInformation, DateTime statusDate,
            UserSyncStatus userSyncStatus, UserSyncStatus adUserSyncStatus)
        {
            DisplayName = displayName;
            Sid = sid;
            AdditionalInformation = additionalInformation;
            StatusDate = statusDate;
            UserSyncStatus = userSyncStatus;
            AdUserSyncStatus = adUserSyncStatus;
        }

        public string DisplayName { get; set; }
        public string Sid { get; set; }
        public string EmailAddress { get; set; }
        public string AdditionalInformation { get; set; }
        public DateTime StatusDate { get; set; }
        public UserSyncStatus UserSyncStatus { get; set; }
        public UserSyncStatus AdUserSyncStatus { get; set; }
    }
}
