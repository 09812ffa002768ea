/*
 * Collects directory class and attribute names as string constants, nested by the kind of
 * directory object they belong to. Each member is a const inside an internal class, so every use
 * copies the string into the calling code when it compiles. The class is partial, and its WMI
 * names live in the Wmi part. Most strings carry a DalroTo- prefix; the exceptions are the names
 * in Global, the two AirPrint names and User.DalroToUser.
 */
namespace Cyrarix.Common.Repository
{
    internal static partial class Constants
    {
        /// <summary>
        /// Groups names by directory object kind; in a group with a ClassName, that member is the
        /// object class and the rest are attribute names.
        /// </summary>
        public static class AdLds
        {
            /// <summary>
            /// Holds the names without the DalroTo- prefix: the standard directory attributes
            /// objectSid, name, displayName, member and distinguishedName, two account flag names
            /// and tp-objectSid.
            /// </summary>
            public static class Global
            {
                /// <summary>
                /// A different attribute from objectSid below, despite the shared suffix; a lookup
                /// by one name does not read the other.
                /// </summary>
                public const string TpObjectSid = "tp-objectSid";
                public const string ObjectSid = "objectSid";
                /// <summary>
                /// Written with an ms-DS- prefix, while MsDSUserAccountDisabled uses msDS-; each
                /// constant keeps its own spelling.
                /// </summary>
                public const string MsDSUserPasswordNotRequired = "ms-DS-UserPasswordNotRequired";

                public const string MsDSUserAccountDisabled = "msDS-UserAccountDisabled";
                public const string Name = "name";
                public const string DisplayName = "displayName";
                public const string Member = "member";
                public const string DistinguishedName = "distinguishedName";
            }
            public static class LicenseServer
            {
                /// <summary>
                /// Holds only an object class name; this group has no attribute names.
                /// </summary>
                public const string ClassName = "DalroTo-LicenseServer";
            }
            public static class MobileServer
            {
                public const string ClassName = "DalroTo-MobileServer";
                /// <summary>
                /// This has the same string as User.DalroToCbRoot. The two constants are
                /// independent, so editing one leaves the other unchanged.
                /// </summary>
                public const string DalroToCbRoot = "DalroTo-cbRoot";
                /// <summary>
                /// This has the same string as User.DalroToCbeMailAddress, but it is a separate
                /// constant.
                /// </summary>
                public const string DalroToCbEMailAddress = "DalroTo-cbeMailAddress";
                /// <summary>
                /// The string is tpTPMPSRegistrationState, with tp twice, while the constant name
                /// carries only one Tpmps.
                /// </summary>
                public const string DalroToTpmpsRegistrationState = "DalroTo-tpTPMPSRegistrationState";
                public const string DalroToTpServerUrl = "DalroTo-tpServerURL";
                /// <summary>
                /// A separate attribute from DalroToTpServerUrl; the two differ only by the
                /// trailing Ext.
                /// </summary>
                public const string DalroToTpServerUrlExt = "DalroTo-tpServerURLExt";
            }
            /// <summary>
            /// Holds one attribute name and no ClassName, unlike LicenseServer and MobileServer.
            /// </summary>
            public static class PublishingServer
            {
                /// <summary>
                /// This has the same string as User.DalroToCCUserHomeLocation, but it is a
                /// separate constant.
                /// </summary>
                public const string DalroToccUserHomeLocation = "DalroTo-ccUserHomeLocation";
            }
            public static class DalroToFeatures
            {
                public const string ClassName = "DalroTo-Features";
                /// <summary>
                /// Unlike most names in this file, these two values carry no "DalroTo-" part.
                /// </summary>
                public const string AirPrintAddress = "AirPrintAddress";
                public const string AirPrintEnabled = "AirPrintEnabled";
            }
            /// <summary>
            /// Apart from DalroToUser, the strings are in alphabetical order ignoring case: the cb
            /// names, then cc, fmp, pp and tp, and finally userPassword. Constant names do not
            /// always match the casing of their strings: DalroToCbSmsNumber holds cbSMSNumber,
            /// DalroToCbTpuid holds cbTPUID, DalroToCCHcPassword holds ccHCPassword and DalroToCCSn
            /// holds ccSN. LDAP matches attribute names case-insensitively, but a plain C# string
            /// comparison does not.
            /// </summary>
            public static class User
            {
                /// <summary>
                /// The value is the bare word "User", without the "DalroTo-" part the other
                /// members here carry.
                /// </summary>
                public const string DalroToUser = "User";
                public const string DalroToCbAuthKey = "DalroTo-cbAuthKey";
                public const string DalroToCbDefaultLink = "DalroTo-cbDefaultLink";
                public const string DalroToCbDiskQuota = "DalroTo-cbDiskQuota";
                public const string DalroToCbeMailAddress = "DalroTo-cbeMailAddress";
                public const string DalroToCbFaxForms = "DalroTo-cbFaxForms";
                public const string DalroToCbFaxRights = "DalroTo-cbFaxRights";
                public const string DalroToCbHtmlCodepage = "DalroTo-cbHtmlCodepage";
                public const string DalroToCbLanguageID = "DalroTo-cbLanguageID";
                public const string DalroToCbMailDirectory = "DalroTo-cbMailDirectory";
                public const string DalroToCbMailServer = "DalroTo-cbMailServer";
                public const string DalroToCbRemoteBrowse = "DalroTo-cbRemoteBrowse";
                public const string DalroToCbreplyTo = "DalroTo-cbreplyTo";
                public const string DalroToCbRoot = "DalroTo-cbRoot";
                public const string DalroToCbSmsNumber = "DalroTo-cbSMSNumber";
                public const string DalroToCbTpuid = "DalroTo-cbTPUID";
                public const string DalroToCbUserPrinters = "DalroTo-cbUserPrinters";
                public const string DalroToCbUserRights = "DalroTo-cbUserRights";
                /// <summary>
                /// Starts the cc run, which lasts through the Workplace names.
                /// </summary>
                public const string DalroToCCAllowDeviceRegistrationUntil = "DalroTo-ccAllowDeviceRegistrationUntil";
                public const string DalroToCCClientCert = "DalroTo-ccClientCert";
                public const string DalroToCCCloudStorage = "DalroTo-ccCloudStorage";
                /// <summary>
                /// ccDevice and ccDevices are two separate attributes that differ only by the final
                /// s.
                /// </summary>
                public const string DalroToCCDevice = "DalroTo-ccDevice";
                public const string DalroToCCDevices = "DalroTo-ccDevices";
                public const string DalroToCCEnabled = "DalroTo-ccEnabled";
                public const string DalroToCCFailedLogonCount = "DalroTo-ccFailedLogonCount";
                public const string DalroToCCFavoritePrinters = "DalroTo-ccFavoritePrinters";
                public const string DalroToCCFaxJobMaxPages = "DalroTo-ccFaxJobMaxPages";
                public const string DalroToCCFaxQuotaCount = "DalroTo-ccFaxQuotaCount";
                public const string DalroToCCFaxQuotaMaxCount = "DalroTo-ccFaxQuotaMaxCount";
                public const string DalroToCCFaxQuotaMaxPages = "DalroTo-ccFaxQuotaMaxPages";
                public const string DalroToCCFaxQuotaOffset = "DalroTo-ccFaxQuotaOffset";
                public const string DalroToCCFaxQuotaPages = "DalroTo-ccFaxQuotaPages";
                public const string DalroToCCFaxQuotaStart = "DalroTo-ccFaxQuotaStart";
                public const string DalroToCCGivenName = "DalroTo-ccGivenName";
                public const string DalroToCCGroup = "DalroTo-ccGroup";
                public const string DalroToCCHcPassword = "DalroTo-ccHCPassword";
                /// <summary>
                /// ccHost and ccHostEx below are separate attributes.
                /// </summary>
                public const string DalroToCCHost = "DalroTo-ccHost";
                public const string DalroToCCHostEx = "DalroTo-ccHostEx";
                public const string DalroToCCInitials = "DalroTo-ccInitials";
                public const string DalroToCCIsMarkedForDeletion = "DalroTo-ccIsMarkedForDeletion";
                public const string DalroToCCLastChange = "DalroTo-ccLastChange";
                public const string DalroToCCLastRegistration = "DalroTo-ccLastRegistration";
                public const string DalroToCCLogonName = "DalroTo-ccLogonName";
                public const string DalroToCCMaxDeviceCount = "DalroTo-ccMaxDeviceCount";
                public const string DalroToCCPrintCaps = "DalroTo-ccPrintCaps";
                public const string DalroToCCPrintServers = "DalroTo-ccPrintServers";
                /// <summary>
                /// A different attribute from DalroToCbRemoteBrowse; the cc name ends in U, as
                /// ccUserRightsU does beside cbUserRights.
                /// </summary>
                public const string DalroToCCRemoteBrowseU = "DalroTo-ccRemoteBrowseU";
                public const string DalroToCCServiceLevel = "DalroTo-ccServiceLevel";
                public const string DalroToCCSn = "DalroTo-ccSN";
                public const string DalroToCCSPassword = "DalroTo-ccsPassword";
                public const string DalroToCCUserHomeLocation = "DalroTo-ccUserHomeLocation";
                public const string DalroToCCUserRightsU = "DalroTo-ccUserRightsU";
                /// <summary>
                /// The Workplace names put a hyphen after ccWorkplace, so their strings contain two
                /// hyphens.
                /// </summary>
                public const string DalroToCCWorkplaceBlacklist = "DalroTo-ccWorkplace-Blacklist";
                public const string DalroToCCWorkplaceMaxFileSize = "DalroTo-ccWorkplace-MaxFileSize";
                public const string DalroToCCWorkplaceQuota = "DalroTo-ccWorkplace-Quota";
                public const string DalroToCCWorkplaceUser = "DalroTo-ccWorkplace-User";
                public const string DalroToCCWorkplaceUserPwd = "DalroTo-ccWorkplace-UserPwd";
                /// <summary>
                /// The fmp, pp and tp names follow the cc run, still in alphabetical order.
                /// </summary>
                public const string DalroToFmpAuthenticationMethod = "DalroTo-fmpAuthenticationMethod";
                public const string DalroToFmpPassword = "DalroTo-fmpPassword";
                public const string DalroToFmpUserID = "DalroTo-fmpUserID";
                public const string DalroToPPEnabled = "DalroTo-ppEnabled";
                public const string DalroToTpmpsEnabled = "DalroTo-tpmpsEnabled";
                public const string DalroToTpUserEnabled = "DalroTo-tpUserEnabled";

                public const string DalroToTpUserEnabledTime = "DalroTo-tpUserEnabledTime";

                public const string DalroToTpUserSyncTime = "DalroTo-tpUserSyncTime";
                /// <summary>
                /// After the prefix the string starts with a lowercase user, so it sorts after
                /// every tp name.
                /// </summary>
                public const string DalroToUserPassword = "DalroTo-userPassword";
            }

            /// <summary>
            /// Holds only an object class name, like LicenseServer.
            /// </summary>
            public static class UserManagement
            {
                public const string ClassName = "DalroTo-UserManagement";
            }
        }
    }
}
