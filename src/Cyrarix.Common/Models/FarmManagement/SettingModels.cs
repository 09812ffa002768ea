/*
 * Plain settable property holders for farm settings: the licence server activation mode, the
 * subscription sync mode, password policy numbers and proxy values. Two of the classes carry no
 * members. No class here has any behaviour.
 */
using Cyrarix.Common.Enums;

namespace Cyrarix.Common.Models.FarmManagement
{
    public class LicenseServerSettingModel
    {
        public UserAuthenticationModi UserActivationMode { get; set; }
        public string LicenseType { get; set; }
    }

    public class SubscriptionsSettingModel
    {
        public DalroToSubscriptionsMode DalroToSyncSubscriptionsMode { get; set; }
        public string LicenseType { get; set; }
    }

    public class AdamPasswordSettingModel
    {
        /// <summary>
        /// The four password settings are plain ints, and nothing in this class checks their range.
        /// </summary>
        public int DalroToCCMaxFailedLogonCount { get; set; }
        public int DalroToCCMinPwLength { get; set; }
        public int DalroToCCPwChangeInterval { get; set; }
        public int DalroToCCPwSettings { get; set; }
    }

    public class ProxySettingsModel
    {
        public string ProxyTpccFileSrvUrl { get; set; }
        public string ProxyTpmsslCertThumbprint { get; set; }
    }

    public class PublicSharingSettingModel
    {
    }

    public class ConnectionSettingModel
    {
    }
}
