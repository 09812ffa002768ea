/*
 * Builds the subscription summary for the installed license. GetValidity reads license info from
 * the injected license manager and picks an end date, either from a license entry or from the live
 * product status. It passes that date to CalculateWeeksLeft, which fills the unit and title fields
 * on the same SubscriptionModel. The model's string fields hold resource-style keys such as
 * "Title_EndofSubscription" rather than display text. ChangeStatusOfFilter stands apart and
 * rewrites five-digit filter codes.
 */
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.Common.Models.Reporting;
using Cyrarix.Common.Services.Interfaces;
using System;
using System.Linq;
using System.ServiceModel;

namespace Cyrarix.Common.Services
{
    public class ReportingService: IReportingService
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly ILicenseManager licenseManager;

        public ReportingService(ILicenseManager licenseManager)
        {
            this.licenseManager = licenseManager;
        }

        public SubscriptionModel GetValidity()
        {
            logger.Trace("GetValidity...");
            // The title starts as the expire-in key and is only ever switched to the
            // end-of-subscription key below or in CalculateWeeksLeft.
            var subscriptionModel = new SubscriptionModel { SubscriptionTitle = "Title_ExpireIn" };
            var license = licenseManager.GetLicenseInfo();
            if (license.LicenseType == Services.Models.Enums.LicenseType.NoLicense)
            {
                logger.Info("No valid license is installed.");
                // With no license and no old-engine licenses, the model keeps only the default
                // title and has no end date.
                if (license.OldEngineLicenseCount <= 0) return subscriptionModel;

                subscriptionModel.SubscriptionTitle = "Title_EndofSubscription";
                subscriptionModel.SubscriptionUnitName = "Title_NoValidSubscription";
                return subscriptionModel;
            }

            // Sorted by the valid-until day. LINQ ordering is stable, so the later descending sort
            // on SubscriptionUntil keeps this order among ties.
            var wmiLicenseAllList = license.LicenseList.OrderBy(x => x.ValidUntil.Date).ToList();
            // Either an activated entry whose key starts with TPUS or TPUD, or any entry with a
            // subscription end set, switches the title to the same key.
            if (wmiLicenseAllList.FirstOrDefault(x => x.Activated && (x.LicenseKey.StartsWith("TPUS") || x.LicenseKey.StartsWith("TPUD"))) != null)
                subscriptionModel.SubscriptionTitle = "Title_EndofSubscription";

            if (wmiLicenseAllList.FirstOrDefault(x => x.SubscriptionUntil != default(DateTime)) != null)
                subscriptionModel.SubscriptionTitle = "Title_EndofSubscription";

            var wmiLicense = wmiLicenseAllList.OrderByDescending(x => x.SubscriptionUntil).FirstOrDefault();
            if (wmiLicense != null)
            {
                // An unactivated entry supplies its own ValidUntil, while an activated one defers
                // to the product status expiration date.
                if (wmiLicense.Activated == false)
                {
                    subscriptionModel.LicenseEndDate = wmiLicense.ValidUntil;
                    CalculateWeeksLeft(subscriptionModel, wmiLicense.ValidUntil);
                }
                else
                {
                    var wmiLatest = licenseManager.GetProductStatus(); 
                    subscriptionModel.LicenseEndDate = wmiLatest.SubscriptionExpirationDate;
                    CalculateWeeksLeft(subscriptionModel, wmiLatest.SubscriptionExpirationDate);
                }

                return subscriptionModel;
            }

            // Reached only when the license list is empty.
            var wmi = licenseManager.GetProductStatus();
            subscriptionModel.LicenseEndDate = wmi.SubscriptionExpirationDate;
            CalculateWeeksLeft(subscriptionModel, wmi.SubscriptionExpirationDate);
            return subscriptionModel;
        }

        /// <summary>
        /// Changes the caller's array in place and returns it. Reads the first four entries, so
        /// fewer than four throws.
        /// </summary>
        public int?[] ChangeStatusOfFilter(int?[] filters)
        {
            logger.Trace("ChangeStatusOfFilter...");
            // For example, 12345 becomes "012111" and so 12111. Values with any other digit count
            // are left unchanged.
            for (var i = 0; i < 4; i++)
            {
                var value = Convert.ToString(filters[i]);
                if (value.Length != 5) continue;

                var switchState = "0" + value[0] + value[1] + "111";
                filters[i] = Convert.ToInt32(switchState);
            }
            return filters;
        }

        private static void CalculateWeeksLeft(SubscriptionModel subModel, DateTime licenseEndDate, bool useSubscription = false)
        {
            logger.Trace("CalculateWeeksLeft ... entering");

            try
            {
                // A default date means no end date is known, and this branch overrides any title
                // GetValidity chose.
                if (licenseEndDate == default(DateTime))
                {
                    subModel.SubscriptionUnit = string.Empty;
                    subModel.SubscriptionTitle = "Title_EndofSubscription";
                    subModel.SubscriptionUnitName = "Title_NoValidSubscription";
                    return;
                }
                logger.Info(string.Format("---ValidUntil (WMI):  {0:O}", licenseEndDate));
                // Formats the model's LicenseEndDate rather than the parameter. Every caller here
                // sets both to the same value first.
                subModel.SubscriptionUnit = subModel.LicenseEndDate.ToString("dd MM yyyy");

                if (subModel.SubscriptionUnit == string.Empty)
                {
                    subModel.SubscriptionUnitName = useSubscription ? "Title_Week" : "Title_overdue";
                }
            }
            catch (Exception ex)
            {
                // Only a FaultException propagates. Any other exception is swallowed, leaving the
                // model partly filled.
                if (ex is FaultException) throw;
            }
            finally
            {
                logger.Trace("CalculateWeeksLeft ... leaving");
            }
        }
    }
}
