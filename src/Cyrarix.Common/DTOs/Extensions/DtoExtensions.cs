/*
 * Extension methods that copy service models field by field into the DTOs the REST service
 * serialises. Each ToDto overload builds a new DTO. The AD sync protocol overload calls the user
 * overload for each entry. Some fields change name or type on the way, such as Step to State,
 * EmailAddress to EMail and IsMarkedForDeletion to IsMarkedForRemoval.
 */
using System.Linq;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.FarmManagement;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.DTOs.Extensions
{
    /// <summary>
    /// Turns the service models into the DTOs the REST service sends to the client.
    /// </summary>
    public static class DtoExtensions
    {
        /// <summary>
        /// The model's Step is sent as State.
        /// </summary>
        public static MobileServerDto ToDto(this MobileServerModel model)
        {
            return new MobileServerDto
            {
                CbRoot = model.CbRoot,
                EMail = model.EMail,
                ExternalUrl = model.ExternalUrl,
                State = model.Step
            };
        }

        /// <summary>
        /// The counts are converted with explicit casts to the DTO's long and int properties; the
        /// licence type and flags are copied as they are.
        /// </summary>
        public static LicenseModelDto ToDto(this LicenseModel model)
        {
            return new LicenseModelDto
            {
                UsedLicensesBlocked = (long)model.UsedLicensesBlocked,
                UsedLicensesNotBlocked = (long)model.UsedLicensesNotBlocked,
                BlockedLicenses = (long)model.BlockedLicenses,
                FreeLicenses = (int)model.FreeLicenses,
                LicenseType = model.LicenseType,
                IsUnlimitedLicense = model.IsUnlimitedLicense,
                UserActivatedButNoLicenses = model.UserActivatedButNoLicenses
            };
        }

        /// <summary>
        /// Users must not be null, or Select throws. Each entry goes through the AdSyncUser
        /// overload, and ToList makes the List the DTO requires.
        /// </summary>
        public static AdSyncProtocolModelDto ToDto(this AdSyncProtocolModel model)
        {
            return new AdSyncProtocolModelDto
            {
                Users = model.Users.Select(u => u.ToDto()).ToList(),
                IsNew = model.IsNew,
                SyncDate = model.SyncDate
            };
        }

        /// <summary>
        /// The status values are cast: UserSyncStatus and UserSyncStatusDto share their numbers.
        /// </summary>
        public static AdSyncUserDto ToDto(this AdSyncUser user)
        {
            return new AdSyncUserDto
            {
                DisplayName = user.DisplayName,
                AdditionalInformation = user.AdditionalInformation,
                UserSyncStatus = (UserSyncStatusDto)user.UserSyncStatus,
                AdUserSyncStatus = (UserSyncStatusDto)user.AdUserSyncStatus
            };
        }

        /// <summary>
        /// EmailAddress becomes EMail and IsMarkedForDeletion becomes IsMarkedForRemoval; nullable
        /// flags keep a null.
        /// </summary>
        public static DalroToSettingsModelDto ToDto(this DalroToSettingsModel model)
        {
            return new DalroToSettingsModelDto
            {
                UserID = model.UserID,
                DisplayName = model.DisplayName,
                EMail = model.EmailAddress,
                CBRoot = model.CbRoot,
                UserEnabled = model.UserEnabled,
                UserMobilePrintEnabled = model.UserMobilePrintEnabled,
                IsBlocked = model.IsBlocked,
                IsMarkedForRemoval = model.IsMarkedForDeletion
            };
        }
    }
}
