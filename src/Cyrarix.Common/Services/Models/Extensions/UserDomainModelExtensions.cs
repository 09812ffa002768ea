/*
 * Maps AD LDS users to the sync-protocol line of a removed user, to the DalroTo settings DTO, and
 * to a list of SIDs.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyrarix.Common.Services.Models.Extensions
{
    public static class UserDomainModelExtensions
    {
        /// <summary>
        /// The protocol line of a user that was erased from AD LDS.
        /// </summary>
        public static AdSyncUser ToAdSyncUser(this UserDomainModel user)
        {
            // A null StatusDate becomes default(DateTime). Both the AD LDS and the AD states are
            // set to Removed.
            return new AdSyncUser(user.DisplayName, user.SecurityIdentifier, user.AdditionalInformation,
                user.StatusDate ?? default, UserSyncStatus.Removed, UserSyncStatus.Removed)
            {
                EmailAddress = user.EmailAddress
            };
        }

        public static IEnumerable<DalroToSettingsModel> ToDalroToSettingsModel(this IEnumerable<UserDomainModel> users)
        {
            // Select is deferred, so the mapping runs each time the result is enumerated.
            // LicenseType is left null. UserID is filled from the SID, not from
            // UserDomainModel.UserID.
            return users.Select(user => new DalroToSettingsModel
            {
                UserID = user.SecurityIdentifier,
                DisplayName = user.DisplayName,
                EmailAddress = user.EmailAddress,
                CbRoot = user.CbRoot,
                UserEnabled = user.EnabledDalroTo,
                UserMobilePrintEnabled = user.EnabledMobilePrint,
                IsBlocked = user.IsBlocked,
                IsMarkedForDeletion = user.IsMarkedForDeletion
            });
        }

        public static IEnumerable<string> ToIdList(this IEnumerable<UserDomainModel> users)
        {
            // ToList builds the list at once, unlike ToDalroToSettingsModel.
            return users.Select(user => user.SecurityIdentifier).ToList();
        }
    }
}
