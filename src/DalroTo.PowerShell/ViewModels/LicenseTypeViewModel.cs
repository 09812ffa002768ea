using Cyrarix.Common.Services.Models.Enums;

namespace DalroTo.PowerShell.ViewModels
{
    /// <summary>
    /// The licence type as shown by Get-TPLicenseInfo; made from the type the server sends.
    /// </summary>
    public class LicenseTypeViewModel
    {
        public LicenseTypeViewModel(LicenseType licenseType)
        {
            LicenseType = licenseType;
        }

        public LicenseType LicenseType { get; }

        public static implicit operator LicenseTypeViewModel(LicenseType licenseType)
        {
            return new LicenseTypeViewModel(licenseType);
        }

        public override string ToString()
        {
            return LicenseType.ToString();
        }
    }
}
