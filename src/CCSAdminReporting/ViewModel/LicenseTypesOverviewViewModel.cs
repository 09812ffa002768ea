/*
 * Carries the license type and the evaluation flag that TPController sets when any license is
 * unactivated.
 */
using Cyrarix.Common.Services.Models.Enums;

namespace CCSAdminReporting.ViewModel
{
    public class LicenseTypesOverviewViewModel
    {
        public LicenseType LicenseType { get; set; }
        public bool IsInEvaluation { get; set; }
    }
}
