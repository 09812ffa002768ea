/*
 * Plain data holder for license figures and flags; it has no logic and its values are set by
 * whoever builds it.
 */
namespace DalroTo.PowerShell.ViewModels
{
    public class LicenseModelViewModel
    {
        public long Within28DayPeriod { get; set; }
        public long OutsideBlockingPeriod { get; set; }
        public int FreeLicenses { get; set; }
        public long NotUsedAndBlocked { get; set; }
        public LicenseTypeViewModel LicenseType { get; set; }
        public bool IsUnlimitedLicense { get; set; }
        public bool UserActivatedButNoLicenses { get; set; }
    }
}
