using System;
using System.Collections.Generic;
using Cyrarix.Common.Services.Models.Enums;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// A licence key as the licence server reports it.
    /// </summary>
    public class LicenseWmiModel : IComparable<LicenseWmiModel>
    {
        public string LicenseKey { get; set; }
        public bool Valid { get; set; }
        public bool IsDemo { get; set; }
        public bool Activated { get; set; }
        public int InstanceCount { get; set; }
        public DateTime SubscriptionUntil { get; set; }
        public DateTime ValidUntil { get; set; }

        /// <summary>
        /// Sorted by key.
        /// </summary>
        public int CompareTo(LicenseWmiModel other)
        {
            return string.CompareOrdinal(LicenseKey, other?.LicenseKey);
        }
    }

    /// <summary>
    /// The licences that count, and the licence type they give.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseType LicenseType { get; set; }
        public List<LicenseWmiModel> LicenseList { get; set; } = new List<LicenseWmiModel>();
        public List<LicenseWmiModel> ServiceProviderLicenses { get; set; } = new List<LicenseWmiModel>();
        public int OldEngineLicenseCount { get; set; }
        public int ServiceProviderLicensesCount { get; set; }
    }

    /// <summary>
    /// Licence usage.
    /// </summary>
    public class LicenseModel
    {
        public int FreeLicenses { get; set; }
        public int UsedLicenses { get; set; }
        public int UsedLicensesBlocked { get; set; }
        public int UsedLicensesNotBlocked { get; set; }
        public long BlockedLicenses { get; set; }
        public bool IsUnlimitedLicense { get; set; }
        public bool UserActivatedButNoLicenses { get; set; }
        public LicenseType LicenseType { get; set; }
    }

    /// <summary>
    /// The licence server's answer to GetLLics.
    /// </summary>
    public class GetLLicsModel
    {
        public long BlockedLicences { get; set; }

        /// <summary>
        /// Licences that become free again, per day from tomorrow on.
        /// </summary>
        public IEnumerable<long> NextReusableLicensesList { get; set; } = new List<long>();
    }

    public class ProductStatusModel
    {
        public DateTime SubscriptionExpirationDate { get; set; }
    }

    /// <summary>
    /// A host the licence server has seen.
    /// </summary>
    public class HostCacheModel
    {
        public string Host { get; set; }
        public DateTime LastAccess { get; set; }
    }

    public class LicenseServer
    {
        public string ServerName { get; set; }
    }
}
