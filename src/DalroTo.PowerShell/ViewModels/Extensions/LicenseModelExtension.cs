/*
 * Copies a license DTO into the PowerShell license view model field by field, with no checks or
 * computed values, and several counts are carried under different property names.
 */
using Cyrarix.Common.DTOs;

namespace DalroTo.PowerShell.ViewModels.Extensions
{
    internal static class LicenseModelExtension
    {
        internal static LicenseModelViewModel ToViewModel(this LicenseModelDto dto)
        {
            // UsedLicensesBlocked goes to Within28DayPeriod and BlockedLicenses to
            // NotUsedAndBlocked, so the two blocked counts must not be swapped.
            return new LicenseModelViewModel
            {
                Within28DayPeriod = dto.UsedLicensesBlocked,
                OutsideBlockingPeriod = dto.UsedLicensesNotBlocked,
                FreeLicenses = dto.FreeLicenses,
                NotUsedAndBlocked = dto.BlockedLicenses,
                LicenseType = dto.LicenseType,
                IsUnlimitedLicense = dto.IsUnlimitedLicense,
                UserActivatedButNoLicenses = dto.UserActivatedButNoLicenses
            };
        }
    }
}
