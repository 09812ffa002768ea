/*
 * Licence counts for the REST client, filled from LicenseModel by ToDto, which casts the counts.
 */
using Cyrarix.Common.Services.Models.Enums;

namespace Cyrarix.Common.DTOs
{
    public class LicenseModelDto
    {
        public long UsedLicensesBlocked { get; set; }
        public long UsedLicensesNotBlocked { get; set; }
        public long BlockedLicenses { get; set; }
        public int FreeLicenses { get; set; }
        public LicenseType LicenseType { get; set; }
        public bool IsUnlimitedLicense { get; set; }
        public bool UserActivatedButNoLicenses { get; set; }
    }
}
