/*
 * Computes license capacity and usage for the DalroTo product by combining license records from
 * the license store, per-product counters from the cclucs store, and directory user queries made
 * through the repository. GetLicenseInfo filters the stored license keys and picks one license
 * family by a fixed prefix priority. GetMaxUserCount turns that family into a seat limit through
 * GetCount, and GetFreeLicenseCount subtracts enabled and blocked users from that limit.
 * CheckForUser and CheckForUserAsync throw LicenseException when a requested user count exceeds
 * the free seats, and GetLicenseUsage gathers the counts into one LicenseModel. The class keeps no
 * state besides the three injected stores, which are queried on every call; ResetCache clears
 * their caches.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Threading.Tasks;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Extensions;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.Common.Repository.Extensions;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using Cyrarix.Common.Services.Models.Extensions;
using Cyrarix.Common.Helpers;

namespace Cyrarix.Common.Services
{
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Keys whose second dash-separated segment is below this value are counted as old-engine
        /// licenses. It is also appended to prefixes to build license names for GetCount and
        /// GetProductStatus.
        /// </summary>
        private const int dalrotoLicenseMinimum = 1222;
        /// <summary>
        /// GetMaxUserCount compares the first two characters of the chosen key with this value to
        /// decide how to build the license name.
        /// </summary>
        private const string perpetualLicensingIndicate = "TP";
        /// <summary>
        /// Passed to cclucsStore.GetLLics. GetProductStatus declares a local variable with the same
        /// name that hides this constant.
        /// </summary>
        private const string productCode = "DalroTo";
        /// <summary>
        /// GetLicenseInfo drops any key whose first segment is not one of these prefixes, unless it
        /// already dropped that key through the old-engine date test.
        /// </summary>
        private static readonly string[] dalrotoValidLicensetypes = {"TLUS", "TPUS", "TPUD", "TEPS", "TLSP"};
        private readonly ICclucsStore cclucsStore;
        private readonly ILicenseStore licenseStore;
        private readonly IRepository repository;
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public LicenseManager(ILicenseStore licenseStore, ICclucsStore cclucsStore,
            IRepository repository)
        {
            this.licenseStore = licenseStore;
            this.cclucsStore = cclucsStore;
            this.repository = repository;
        }

        /// <summary>
        /// The list holds at most one entry, built from the store's "displayName" property. It is
        /// empty when the store returns null.
        /// </summary>
        public IEnumerable<LicenseServer> GetLicenseServerList()
        {
            logger.Trace("GetLicenseServerList ... entering");

            var list = new List<LicenseServer>();
            try
            {
                var licenseServer = repository.LicenseServerStore.GetLicenseServers();
                if (licenseServer != null)
                {
                    var serverName = licenseServer.GetPropertyValueAsString("displayName");
                    list.Add(new LicenseServer {ServerName = serverName});
                }

                logger.Info($"License Server Count: {list.Count}");
                foreach (var li in list)
                {
                    logger.Info($"License Server name: {li.ServerName}");
                }

                return list;
            }
            finally
            {
                logger.Trace("GetLicenseServerList ... leaving");
            }
        }

        public void CheckForUser(int userCount)
        {
            logger.Trace("CheckForUser ... entering");

            // Asking for zero users returns before any store is queried.
            if (userCount == 0)
                return;

            try
            {
                bool isUnlimitedLicense;
                var licenseCount = GetFreeLicenseCount(out isUnlimitedLicense);

                if (isUnlimitedLicense)
                    return;

                // The order of checks matters. With 0 free seats the caller gets
                // NoFreeUserLicense. Only with at least one free seat is the request compared, so
                // 3 free seats and a request for 5 gives NotEnoughLicenses.
                if (licenseCount < 1)
                    throw new LicenseException(
                        LicenseException.ErrorCodes.NoFreeUserLicense);


                if (licenseCount < userCount)
                    throw new LicenseException(
                        LicenseException.ErrorCodes.NotEnoughLicenses);
            }
            finally
            {
                logger.Trace("CheckForUser ... leaving");
            }
        }

        /// <summary>
        /// Gives the same verdicts as CheckForUser, except that a userCount of zero is not
        /// short-circuited. The count is computed on a thread-pool thread through
        /// GetFreeLicenseCountEx, because an out parameter cannot be used inside an async method or
        /// lambda.
        /// </summary>
        public async Task CheckForUserAsync(int userCount)
        {
            logger.Trace("CheckForUserAsync ... entering");

            try
            {
                var result = await Task.Run(() => { return GetFreeLicenseCountEx(); });

                // Item2 is the unlimited flag and Item1 is the free seat count.
                if (result.Item2)
                    return;

                if (result.Item1 < 1)
                    throw new LicenseException(
                        LicenseException.ErrorCodes.NoFreeUserLicense);

                if (result.Item1 < userCount)
                    throw new LicenseException(
                        LicenseException.ErrorCodes.NotEnoughLicenses);
            }
            finally
            {
                logger.Trace("CheckForUserAsync ... leaving");
            }
        }

        /// <summary>
        /// Returns, for each of the next 28 days, the store's reusable-license figure plus the
        /// number of blocked users marked for deletion whose block ends on that day. Entries are
        /// paired by index with the day buckets from GetEnabledUserCountEx.
        /// </summary>
        public List<long> GetNextReusableLicensesList()
        {
            logger.Trace("GetNextReusableLicensesList ... entering");

            try
            {
                var cclucsStoreNextReusableLicensesList = cclucsStore
                    .GetLLics(productCode)
                    .NextReusableLicensesList;

                // The store's list is copied so that the additions below do not change the list
                // the store returned.
                var cclucsStoreNextReusableLicensesListEx =
                    new List<long>(cclucsStoreNextReusableLicensesList);

                var enabledUserCountList = GetEnabledUserCountEx();

                for (var i = 0; i < cclucsStoreNextReusableLicensesListEx.Count; i++)
                {
                    cclucsStoreNextReusableLicensesListEx[i] =
                        cclucsStoreNextReusableLicensesListEx[i] +
                        enabledUserCountList[i];
                }

                return cclucsStoreNextReusableLicensesListEx;
            }
            finally
            {
                logger.Trace("GetNextReusableLicensesList ... leaving");
            }
        }

        /// <summary>
        /// Free seats are the max user count minus enabled users minus the blocked licences
        /// reported by GetLLics. For example, a limit of 50 with 30 enabled users and 5 blocked
        /// gives 15. The result can be negative when usage exceeds the limit.
        /// </summary>
        public int GetFreeLicenseCount(out bool isUnlimitedLicense)
        {
            logger.Trace("GetFreeLicenseCount ... entering");

            try
            {
                isUnlimitedLicense = false;
                var getLLicsModel = cclucsStore.GetLLics(productCode);
                var maxUsercount = GetMaxUserCount();
                long enabledUserCount = GetEnabledUserCount();
                enabledUserCount += getLLicsModel.BlockedLicences;

                // GetCount reports an unlimited license as int.MaxValue. The subtraction below
                // still runs, so the returned number is large but is not int.MaxValue.
                if (maxUsercount.Equals(int.MaxValue))
                {
                    isUnlimitedLicense = true;
                }

                // The long result is narrowed with Convert.ToInt32, which throws OverflowException
                // if the value falls outside the int range.
                var result = maxUsercount - enabledUserCount;

                logger.Info($"Free license count: {result}");

                return Convert.ToInt32(result);
            }
            finally
            {
                logger.Trace("GetFreeLicenseCount ... leaving");
            }
        }

        /// <summary>
        /// GetFreeLicenseCount itself calls GetLLics and GetLicenseInfo, so both stores are queried
        /// again here. The usage figures therefore come from several separate reads.
        /// </summary>
        public LicenseModel GetLicenseUsage()
        {
            logger.Trace("GetLicenseUsage ... entering");
            var licenseModel = new LicenseModel();

            try
            {
                var getLLicsModel = cclucsStore.GetLLics(productCode);
                logger.Info($"GetLLics: {LogHelper.ToJson(getLLicsModel)}");

                var isUnlimitedLicense = false;
                licenseModel.FreeLicenses = GetFreeLicenseCount(out isUnlimitedLicense);
                licenseModel.BlockedLicenses = getLLicsModel.BlockedLicences;
                licenseModel.UsedLicenses = GetEnabledUserCount();
                licenseModel.UsedLicensesBlocked = GetUsedBlockedCount();
                licenseModel.UsedLicensesNotBlocked = GetUsedNotBlockedCount();

                if (isUnlimitedLicense)
                {
                    licenseModel.IsUnlimitedLicense = true;
                }

                var licenseInfo = GetLicenseInfo();

                // The flag is raised only when the chosen license type is NoLicense; the other
                // fields are filled in regardless.
                if (licenseInfo.LicenseType == LicenseType.NoLicense)
                {
                    licenseModel.UserActivatedButNoLicenses = true;
                }

                licenseModel.LicenseType = licenseInfo.LicenseType;

                logger.Info($"LicenseModel: {LogHelper.ToJson(licenseModel)}");

                return licenseModel;
            }
            finally
            {
                logger.Trace("GetLicenseUsage ... leaving");
            }
        }

        /// <summary>
        /// The method runs in two stages. First it filters the stored license models by key,
        /// validity and instance count. It then chooses one license family: non-demo licenses are
        /// preferred, and only when none are left are demo licenses used. Within whichever set is
        /// used, prefixes are tried in the order TEPS, TLUS, TPUS, TLUD, TPUD, and the first prefix
        /// with matches sets LicenseList and LicenseType.
        /// </summary>
        public LicenseInfo GetLicenseInfo()
        {
            logger.Trace("GetLicenseInfo ... entering");

            try
            {
                var models = licenseStore.GetLicenseModelList().ToList();

                foreach (var li in models)
                {
                    logger.Debug($"LicenseModel: {LogHelper.ToJson(li)}");
                }

                var licenseInfo = new LicenseInfo();
                var removeList = new List<LicenseWmiModel>();

                foreach (var li in models)
                {
                    // Each key is expected to have at least two dash-separated parts, with a
                    // numeric second part. Otherwise the indexing or Convert.ToInt32 throws.
                    var parseLicensKey = li.LicenseKey.Split('-');

                    if (Convert.ToInt32(parseLicensKey[1]) < dalrotoLicenseMinimum)
                    {
                        licenseInfo.OldEngineLicenseCount++;
                    }

                    // An old-engine key is dropped when the engine start date is later than its
                    // SubscriptionUntil. A key that passes this test, or that is not old-engine,
                    // is then checked against the valid prefix list.
                    if (Convert.ToInt32(parseLicensKey[1]) < dalrotoLicenseMinimum
                        && DateTime.Compare(GetEngineStartDate(), li.SubscriptionUntil) > 0)
                    {
                        removeList.Add(li);
                    }
                    else if (Array.IndexOf(dalrotoValidLicensetypes, parseLicensKey[0]) < 0)
                    {
                        removeList.Add(li);
                    }

                    // A model may be added to removeList more than once. For the repeats,
                    // List.Remove simply returns false.
                    if (li.Valid == false)
                    {
                        removeList.Add(li);
                    }

                    // Apart from TEPS keys, any license with fewer than two instances is dropped.
                    if (!li.LicenseKey.StartsWith("TEPS", StringComparison.Ordinal)
                        && li.InstanceCount < 2)
                    {
                        removeList.Add(li);
                    }
                }

                foreach (var li in removeList)
                {
                    models.Remove(li);
                }

                // The TLSP licenses that survive filtering are reported separately. Their count
                // comes from the store and not from this list.
                var serviceProviderLicenses = models.FindAll(element =>
                    element.Valid && element.LicenseKey.StartsWith("TLSP", StringComparison.Ordinal));

                if (serviceProviderLicenses.Count != 0)
                {
                    licenseInfo.ServiceProviderLicenses = serviceProviderLicenses;
                    licenseInfo.ServiceProviderLicensesCount = licenseStore.GetLicenseCount("TLSP");
                }

                var demoFilteredLicenseList = models.FindAll(element => !element.IsDemo);
                if (demoFilteredLicenseList.Count == 0)
                {
                    var demoLicenseList = models.FindAll(element => element.IsDemo);

                    // When no licenses survive filtering, LicenseList is set to this empty list
                    // and LicenseType is not set.
                    if (demoLicenseList.Count == 0)
                    {
                        licenseInfo.LicenseList = demoLicenseList;
                        return licenseInfo;
                    }

                    var emergencyLicenseList =
                        demoLicenseList.FindAll(element => element.LicenseKey.StartsWith("TEPS", StringComparison.Ordinal));

                    if (emergencyLicenseList.Count > 0)
                    {
                        licenseInfo.LicenseList = emergencyLicenseList;
                        licenseInfo.LicenseType = LicenseType.EmergencyLicense;
                        return licenseInfo;
                    }

                    emergencyLicenseList =
                        demoLicenseList.FindAll(element =>
                            element.LicenseKey.StartsWith("TLUS", StringComparison.Ordinal));

                    if (emergencyLicenseList.Count > 0)
                    {
                        licenseInfo.LicenseType = LicenseType.AnnualUserPremiumLicense;
                        licenseInfo.LicenseList = emergencyLicenseList;
                        return licenseInfo;
                    }

                    emergencyLicenseList =
                        demoLicenseList.FindAll(element =>
                            element.LicenseKey.StartsWith("TPUS", StringComparison.Ordinal));

                    if (emergencyLicenseList.Count > 0)
                    {
                        licenseInfo.LicenseType = LicenseType.PerpetualUserPremiumLicense;
                        licenseInfo.LicenseList = emergencyLicenseList;
                        return licenseInfo;
                    }

                    emergencyLicenseList =
                        demoLicenseList.FindAll(element =>
                            element.LicenseKey.StartsWith("TLUD", StringComparison.Ordinal));

                    if (emergencyLicenseList.Count > 0)
                    {
                        licenseInfo.LicenseType = LicenseType.AnnualUserLicense;
                        licenseInfo.LicenseList = emergencyLicenseList;
                        return licenseInfo;
                    }

                    emergencyLicenseList =
                        demoLicenseList.FindAll(element =>
                            element.LicenseKey.StartsWith("TPUD", StringComparison.Ordinal));

                    if (emergencyLicenseList.Count > 0)
                    {
                        licenseInfo.LicenseType = LicenseType.PerpetualUserLicense;
                        licenseInfo.LicenseList = emergencyLicenseList;
                        return licenseInfo;
                    }

                    // Reached when demo licenses exist but none matches a prioritised prefix, so
                    // LicenseList and LicenseType keep the defaults of a new LicenseInfo.
                    return licenseInfo;
                }

                // The same prefix priority as in the demo branch, applied to non-demo licenses.
                var newModels = demoFilteredLicenseList.FindAll(element =>
                    element.LicenseKey.StartsWith("TEPS", StringComparison.Ordinal));

                if (newModels.Count > 0)
                {
                    licenseInfo.LicenseList = newModels;
                    licenseInfo.LicenseType = LicenseType.EmergencyLicense;
                    return licenseInfo;
                }

                newModels = demoFilteredLicenseList.FindAll(element =>
                    element.LicenseKey.StartsWith("TLUS", StringComparison.Ordinal));

                if (newModels.Count > 0)
                {
                    licenseInfo.LicenseType = LicenseType.AnnualUserPremiumLicense;
                    licenseInfo.LicenseList = newModels;
                    return licenseInfo;
                }

                newModels = demoFilteredLicenseList.FindAll(element =>
                    element.LicenseKey.StartsWith("TPUS", StringComparison.Ordinal));

                if (newModels.Count > 0)
                {
                    licenseInfo.LicenseType = LicenseType.PerpetualUserPremiumLicense;
                    licenseInfo.LicenseList = newModels;
                    return licenseInfo;
                }

                newModels = demoFilteredLicenseList.FindAll(element =>
                    element.LicenseKey.StartsWith("TLUD", StringComparison.Ordinal));

                if (newModels.Count > 0)
                {
                    licenseInfo.LicenseType = LicenseType.AnnualUserLicense;
                    licenseInfo.LicenseList = newModels;
                    return licenseInfo;
                }

                newModels = demoFilteredLicenseList.FindAll(element =>
                    element.LicenseKey.StartsWith("TPUD", StringComparison.Ordinal));

                if (newModels.Count > 0)
                {
                    licenseInfo.LicenseType = LicenseType.PerpetualUserLicense;
                    licenseInfo.LicenseList = newModels;
                    return licenseInfo;
                }

                return licenseInfo;
            }

            finally
            {
                logger.Trace("GetLicenseInfo ... leaving");
            }
        }

        public bool GetTpUserExtEnable(string server)
        {
            logger.Trace("GetTpUserExtEnable ... entering");

            try
            {
                return cclucsStore.GetTpUserExtEnable(server);
            }
            finally
            {
                logger.Trace("GetTpUserExtEnable ... leaving");
            }
        }

        public void SetTpUserExtEnable(string server, bool enable)
        {
            logger.Trace("SetTpUserExtEnable ... entering");

            try
            {
                cclucsStore.SetTpUserExtEnable(server, enable);
            }
            finally
            {
                logger.Trace("SetTpUserExtEnable ... leaving");
            }
        }

        public ProductStatusModel GetProductStatus()
        {
            logger.Trace("GetProductStatus ... entering");

            try
            {
                var productCode = GetProductCode();
                // The name is the first four characters of the chosen key plus "-1222". When no
                // license survives, the prefix is empty and only "-1222" is passed.
                var result = licenseStore.GetProductStatus(productCode + "-" + dalrotoLicenseMinimum, null);
                logger.Info($"ProductStatusModel: {LogHelper.ToJson(result)}");

                return result;
            }
            finally
            {
                logger.Trace("GetProductStatus ... leaving");
            }
        }

        public IEnumerable<HostCacheModel> GetHostCacheModelList()
        {
            logger.Trace("GetHostCacheModelList ... entering");

            try
            {
                var hostCacheList = cclucsStore.GetHostCacheList();
                // The store's result is converted to an array only when it is not one already, so
                // the logging loop and the caller enumerate the same materialised array.
                var hostCacheModels = hostCacheList as HostCacheModel[] ??
                                      hostCacheList.ToArray();

                foreach (var li in hostCacheModels)
                {
                    logger.Info($"HostCacheModel: {LogHelper.ToJson(li)}");
                }

                return hostCacheModels;
            }
            finally
            {
                logger.Trace("GetHostCacheModelList ... leaving");
            }
        }

        /// <summary>
        /// Returns 0 when no license family is chosen. The store's count is looked up by a name
        /// built from the first chosen key.
        /// </summary>
        public int GetMaxUserCount()
        {
            logger.Trace("GetMaxUserCount ... entering");
            try
            {
                var licenseWmiModels = GetLicenseInfo().LicenseList;
                var result = 0;

                if (licenseWmiModels.Count <= 0)
                    return 0;

                // For a key starting with "TP", the first five characters plus the minimum are
                // used, so "TPUS-" becomes "TPUS-1222" whatever the key's own number is.
                if (licenseWmiModels[0].LicenseKey.Substring(0, 2) == perpetualLicensingIndicate)
                {
                    result = GetCount(licenseWmiModels[0].LicenseKey.Substring(0, 5) + dalrotoLicenseMinimum);
                    logger.Info($"Max user license count: {result}");
                }
                else
                {
                    // Other keys are first sorted by the model's own ordering, then the first nine
                    // characters of the first key are used, so "TLUS-1300-X" gives "TLUS-1300".
                    licenseWmiModels.Sort();
                    result = GetCount(licenseWmiModels[0].LicenseKey.Substring(0, 9));
                    logger.Info($"Max user license count: {result}");
                }

                return result;
            }
            finally
            {
                logger.Trace("GetMaxUserCount ... leaving");
            }
        }

        public void ResetCache()
        {
            logger.Trace("ResetCache ... entering");
            try
            {
                cclucsStore.ResetCache();
                licenseStore.ResetCache();
            }
            finally
            {
                logger.Trace("ResetCache ... leaving");
            }
        }

        /// <summary>
        /// Returns the first four characters of the first chosen license key, or an empty string
        /// when GetLicenseInfo selects nothing.
        /// </summary>
        private string GetProductCode()
        {
            logger.Trace("GetProductCode ... entering");

            try
            {
                var licenseInfo = GetLicenseInfo();

                if (licenseInfo.LicenseList.Count == 0)
                {
                    logger.Warn("Empty ProductCode");
                    return string.Empty;
                }

                var productCode = licenseInfo.LicenseList[0].LicenseKey.Substring(0, 4);
                logger.Info($"ProductCode: {productCode}");
                return productCode;
            }
            finally
            {
                logger.Trace("GetProductCode ... leaving");
            }
        }

        /// <summary>
        /// Counts blocked users who are enabled and marked for deletion, bucketed by the day their
        /// block ends. The query loads only objectSid, and the results are mapped to domain users
        /// so that IsBlocked and BlockedUntil can be read.
        /// </summary>
        private List<long> GetEnabledUserCountEx()
        {
            //get all enabled user in tp ext data
            var ldapQuery = $"(&(objectClass={"User"})({"DalroTo-tpUserEnabled"}=TRUE)({"DalroTo-ccIsMarkedForDeletion"}=TRUE))";
            var propertiesToLoad = new[] {"objectSid"};

            var users = repository.UserStore.GetUsers(ldapQuery, propertiesToLoad, null).ToDomain().Where(x => x.IsBlocked);

            var result = InitializeDaysDictianary();

            foreach (var li in users)
            {
                if (li.BlockedUntil != null)
                {
                    // Formatting as a short date and parsing it back strips the time of day, so
                    // the value matches the midnight keys built by InitializeDaysDictianary.
                    var blockedUntil =
                        DateTime.Parse(li.BlockedUntil.Value.ToShortDateString());

                    // A block ending today, in the past, or more than 28 days ahead has no bucket
                    // and is not counted.
                    if (result.ContainsKey(blockedUntil))
                    {
                        result[blockedUntil] += 1;
                    }
                }
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Keys run from tomorrow through 28 days from today, each at midnight and each starting at
        /// 0. If today is day D, the keys are D+1 through D+28.
        /// </summary>
        private static Dictionary<DateTime, long> InitializeDaysDictianary()
        {
            var result = new Dictionary<DateTime, long>(28);

            //infill dictionary
            for (var i = 0; i < 28; i++)
            {
                result.Add(DateTime.Today.AddDays(1).AddDays(i), 0);
            }

            return result;
        }

        /// <summary>
        /// Counts every user with the enabled flag set. The results are disposed after counting.
        /// </summary>
        private int GetEnabledUserCount()
        {
            //get all enabled user in tp ext data
            var ldapQuery = $"(&(objectClass={"User"})({"DalroTo-tpUserEnabled"}=TRUE))";
            var propertiesToLoad = new[] {"objectSid"};
            var users = repository.UserStore.GetUsers(ldapQuery, propertiesToLoad, null);
            var result = users.Count();
            users.AsParallel().ForAll(user => { user.Dispose(); });
            return result;
        }

        /// <summary>
        /// Counts enabled users whose enabled time is at or after midnight 28 days ago. The date is
        /// written in LDAP generalized-time form, yyyyMMdd followed by 000000.0Z.
        /// </summary>
        private int GetUsedBlockedCount()
        {
            //get all blocked user in tp ext data
            var blockedFrom = DateTime.Today.AddDays(-28);
            var ldapQuery =
                $"(&(objectClass={"User"})({"DalroTo-tpUserEnabled"}=TRUE)({"DalroTo-tpUserEnabledTime"}>={blockedFrom:yyyyMMdd}000000.0Z))";
            var propertiesToLoad = new[] {"objectSid"};
            var users = repository.UserStore.GetUsers(ldapQuery, propertiesToLoad, null);
            var result = users.Count();
            users.AsParallel().ForAll(user => { user.Dispose(); });
            return result;
        }

        /// <summary>
        /// The mirror of GetUsedBlockedCount: it counts enabled users whose enabled time is at or
        /// before the same cutoff, so a user whose time equals the cutoff exactly matches both
        /// queries.
        /// </summary>
        private int GetUsedNotBlockedCount()
        {
            //get all not blocked user in tp ext data
            var blockedFrom = DateTime.Today.AddDays(-28);
            var ldapQuery =
                $"(&(objectClass={"User"})({"DalroTo-tpUserEnabled"}=TRUE)({"DalroTo-tpUserEnabledTime"}<={blockedFrom:yyyyMMdd}000000.0Z))";
            var propertiesToLoad = new[] {"objectSid"};
            var users = repository.UserStore.GetUsers(ldapQuery, propertiesToLoad, null);
            var result = users.Count();
            users.AsParallel().ForAll(user => { user.Dispose(); });
            return result;
        }

        /// <summary>
        /// Used only as the cut-off that GetLicenseInfo compares against the SubscriptionUntil of
        /// old-engine licenses.
        /// </summary>
        private static DateTime GetEngineStartDate()
        {
            var epochEngineTime = new DateTime(1999, 08, 13);
            return epochEngineTime.AddDays(8554);
        }

        /// <summary>
        /// Resolves a license name to a seat count. TEPS names, and a store count of int.MaxValue,
        /// mean unlimited. When both the license and demo counts are positive and differ, the demo
        /// count is subtracted, so 100 and 20 give 80. Equal counts return that value, and any
        /// other case returns the license count, so 0 and 5 give 0.
        /// </summary>
        private int GetCount(string licenseName)
        {
            if (string.IsNullOrEmpty(licenseName))
            {
                throw new ArgumentNullException("licenseName");
            }

            if (licenseName.StartsWith("TEPS", StringComparison.Ordinal))
            {
                return int.MaxValue; //it is unlimited
            }

            var licenseCount = licenseStore.GetLicenseCount(licenseName);
            logger.Info($"LicenseCount: {licenseCount}");

            if (licenseCount == int.MaxValue)
            {
                return licenseCount; //it is unlimited
            }

            var demoLicenseCount = licenseStore.GetDemoLicenseCount(licenseName);
            logger.Info($"DemoLicenseCount: {demoLicenseCount}");

            if (licenseCount > 0 && demoLicenseCount > 0 &&
                licenseCount != demoLicenseCount)
            {
                return licenseCount - demoLicenseCount;
            }

            if (licenseCount == demoLicenseCount)
            {
                return demoLicenseCount;
            }

            return licenseCount;
        }

        /// <summary>
        /// Does the same computation as GetFreeLicenseCount but returns the free count and the
        /// unlimited flag as a tuple. This lets CheckForUserAsync return the result from Task.Run.
        /// It skips the info log.
        /// </summary>
        private Tuple<int, bool> GetFreeLicenseCountEx()
        {
            logger.Trace("GetFreeLicenseCountEx ... entering");

            try
            {
                var isUnlimitedLicense = false;
                var getLLicsModel = cclucsStore.GetLLics(productCode);
                var maxUsercount = GetMaxUserCount();
                long enabledUserCount = GetEnabledUserCount();
                enabledUserCount += getLLicsModel.BlockedLicences;

                if (maxUsercount.Equals(int.MaxValue))
                {
                    isUnlimitedLicense = true;
                }

                var result = maxUsercount - enabledUserCount;
                return new Tuple<int, bool>(Convert.ToInt32(result), isUnlimitedLicense);
            }
            finally
            {
                logger.Trace("GetFreeLicenseCountEx ... leaving");
            }
        }
    }
}
