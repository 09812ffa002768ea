/*
 * Maps a sync user DTO to a view model by copying the name and extra information and turning two
 * separate sync status enums into display text, one for DalroTo and one for AD.
 */
using Cyrarix.Common.DTOs;

namespace DalroTo.PowerShell.ViewModels.Extensions
{
    internal static class SyncUserExtension
    {
        internal static SyncUserViewModel ToViewModel(this AdSyncUserDto user)
        {
            var syncUser = new SyncUserViewModel
            {
                User = user.DisplayName,
                Info = user.AdditionalInformation
            };

            // Any status value not listed here falls to "Unknown", so DalroToStatus is always
            // set.
            switch (user.UserSyncStatus)
            {
                // Ok shows as a dash rather than a word, so only states that differ from normal
                // stand out.
                case UserSyncStatusDto.Ok:
                    syncUser.DalroToStatus = "-";
                    break;
                case UserSyncStatusDto.ToBeDeleted:
                    syncUser.DalroToStatus = "Marked for removal";
                    break;
                case UserSyncStatusDto.Deleted:
                    syncUser.DalroToStatus = "Deleted";
                    break;
                case UserSyncStatusDto.Disabled:
                    syncUser.DalroToStatus = "Disabled";
                    break;
                default:
                    syncUser.DalroToStatus = "Unknown";
                    break;
            }

            // This switch has no ToBeDeleted case, so that value yields "Unknown" here though the
            // DalroTo column shows "Marked for removal", and any other unlisted value also gives
            // "Unknown".
            switch (user.AdUserSyncStatus)
            {
                case UserSyncStatusDto.Ok:
                    syncUser.AdStatus = "-";
                    break;
                case UserSyncStatusDto.Deleted:
                    syncUser.AdStatus = "Deleted";
                    break;
                case UserSyncStatusDto.Disabled:
                    // Only the AD column adds "in AD" to Disabled, so it reads differently from
                    // the DalroTo column.
                    syncUser.AdStatus = "Disabled in AD";
                    break;
                default:
                    syncUser.AdStatus = "Unknown";
                    break;
            }
            return syncUser;
        }
    }
}
