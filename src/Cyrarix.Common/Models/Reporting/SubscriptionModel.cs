using System;

namespace Cyrarix.Common.Models.Reporting
{
    /// <summary>
    /// How long the licence subscription runs; the titles are resource keys.
    /// </summary>
    public class SubscriptionModel
    {
        public string SubscriptionTitle { get; set; }
        public string SubscriptionUnit { get; set; }
        public string SubscriptionUnitName { get; set; }
        public DateTime LicenseEndDate { get; set; }
    }
}
