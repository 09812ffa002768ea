/*
 * Holds product upgrade code GUIDs, in braced form, as public static strings.
 */
namespace Installer.Common.Objects
{
    public struct UpgradeCodes
    {
        public static string CorporateServer = "{FAD66F27-6C4A-4B13-B0CF-4BD3A84D475A}";
        /// <summary>
        /// Personal printing and the RDP engine each have separate x86 and x64 codes; the other
        /// products have one code each.
        /// </summary>
        public static string PersonalPrintingX86 = "{8E17C0C8-9D49-40D2-B32B-C02F389A47F4}";
        public static string PersonalPrintingX64 = "{132BA5AC-4358-4DD4-BAC9-B82A35A9785E}";
        public static string RDPEnginex86 = "{3C6E39A1-9FB0-4436-8FBA-53E29D192696}";
        public static string RDPEnginex64 = "{024D6B36-5455-4C15-9494-2623C025D29A}";
        public static string LicenseManager = "{55AD5F63-FE48-4482-9A7B-B1CD221D5AAB}";
        public static string Engine = "{0F798C83-D050-47AA-B135-8F818C120A50}";

    }
}
