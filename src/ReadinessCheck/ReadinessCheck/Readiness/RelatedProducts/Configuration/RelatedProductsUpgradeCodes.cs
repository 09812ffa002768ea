/*
 * Exposes three upgrade codes by forwarding each property read to the matching member of
 * UpgradeCodes, so each read returns what that member currently holds.
 */
using Installer.Common.Objects;

namespace ReadinessCheck.Readiness.RelatedProducts.Configuration
{
    public static class RelatedProductsUpgradeCodes
    {
        public static string CorporateServer => UpgradeCodes.CorporateServer;

        public static string PersonalPrintingX64 => UpgradeCodes.PersonalPrintingX64;

        public static string RDPEnginex64 => UpgradeCodes.RDPEnginex64;
    }
}
