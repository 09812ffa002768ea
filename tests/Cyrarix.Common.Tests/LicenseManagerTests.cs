/*
 * Runs LicenseManager's licence rules over three in-memory stores that the tests fill: licence
 * keys with seat counts, blocked licences, and a number of enabled users. Each test puts keys and
 * numbers into these stores and builds a manager with CreateManager. It then checks the licence
 * type, the kept keys, the seat totals or the LicenseException raised. xUnit builds a new class
 * instance for each test, so the stores start empty every time.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Threading.Tasks;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services.Models;
using Cyrarix.Common.Services.Models.Enums;
using Xunit;

namespace Cyrarix.Common.Tests
{
    /// <summary>
    /// The licence rules of LicenseManager, over stores the test fills.
    /// </summary>
    public class LicenseManagerTests
    {
        private readonly FakeLicenseStore licenseStore = new FakeLicenseStore();
        private readonly FakeCclucsStore cclucsStore = new FakeCclucsStore();
        private readonly FakeUserStore userStore = new FakeUserStore();

        private LicenseManager CreateManager()
        {
            // The repository supplies only the user store. Licence and blocked-licence data reach
            // the manager through the first two arguments.
            return new LicenseManager(licenseStore, cclucsStore, new FakeRepository(userStore));
        }

        /// <summary>
        /// The defaults give a valid, non-demo key with two instances and no subscription end
        /// (DateTime's default). Each test overrides only what it is about.
        /// </summary>
        private static LicenseWmiModel Key(string key, bool isDemo = false, bool valid = true, int instanceCount = 2,
            DateTime subscriptionUntil = default)
        {
            return new LicenseWmiModel
            {
                LicenseKey = key, IsDemo = isDemo, Valid = valid, InstanceCount = instanceCount, SubscriptionUntil = subscriptionUntil
            };
        }

        [Fact]
        public void GetLicenseInfo_KeepsOnlyKeysThatCount()
        {
            // Of these five keys, only the last, built with every default, is expected to stay in
            // LicenseList. One of the dropped keys is counted as an old-engine licence.
            licenseStore.Keys.AddRange(new[]
            {
                Key("TLUS-1300-A", valid: false),
                Key("TXXX-1300-B"),
                Key("TLUS-1300-C", instanceCount: 1),
                Key("TLUS-1000-D", subscriptionUntil: new DateTime(2010, 1, 1)),
                Key("TLUS-1300-E")
            });

            var info = CreateManager().GetLicenseInfo();

            Assert.Equal(LicenseType.AnnualUserPremiumLicense, info.LicenseType);
            Assert.Equal(new[] { "TLUS-1300-E" }, info.LicenseList.Select(k => k.LicenseKey));
            Assert.Equal(1, info.OldEngineLicenseCount);
        }

        [Fact]
        public void GetLicenseInfo_FullKeysWinOverDemoKeys()
        {
            // One demo key and one full key: the full key decides the type and is the only key
            // kept.
            licenseStore.Keys.AddRange(new[] { Key("TEPS-1300-A", isDemo: true), Key("TPUD-1300-B") });

            var info = CreateManager().GetLicenseInfo();

            Assert.Equal(LicenseType.PerpetualUserLicense, info.LicenseType);
            Assert.Equal("TPUD-1300-B", info.LicenseList.Single().LicenseKey);
        }

        [Fact]
        public void GetLicenseInfo_DemoKeysCountWhenNoFullKeyIsLeft()
        {
            // Both keys are demo keys, so with no full key left, the demo keys set the type.
            licenseStore.Keys.AddRange(new[] { Key("TPUS-1300-A", isDemo: true), Key("TLUS-1300-B", isDemo: true) });

            Assert.Equal(LicenseType.AnnualUserPremiumLicense, CreateManager().GetLicenseInfo().LicenseType);
        }

        [Fact]
        public void NothingLeft_GivesNoLicenseAndNoSeats()
        {
            // The only key is invalid, so nothing is left: no licence type, an empty list and zero
            // seats.
            licenseStore.Keys.Add(Key("TLUS-1300-A", valid: false));
            var manager = CreateManager();

            var info = manager.GetLicenseInfo();

            Assert.Equal(LicenseType.NoLicense, info.LicenseType);
            Assert.Empty(info.LicenseList);
            Assert.Equal(0, manager.GetMaxUserCount());
        }

        [Fact]
        public void GetMaxUserCount_PerpetualKeyTakesDemoSeatsOff()
        {
            licenseStore.Keys.Add(Key("TPUS-1300-A"));
            // Seat counts are looked up under a key that differs from the licence key itself. The
            // store answers 0 for any key it was not given.
            licenseStore.Counts["TPUS-1222"] = 50;
            licenseStore.DemoCounts["TPUS-1222"] = 10;

            // 50 seats less 10 demo seats gives the expected 40.
            Assert.Equal(40, CreateManager().GetMaxUserCount());
        }

        [Fact]
        public void GetMaxUserCount_AnnualKeyIsCountedByItsPrefix()
        {
            licenseStore.Keys.AddRange(new[] { Key("TLUS-1400-B"), Key("TLUS-1300-A") });
            // Only this count is set, so the other key's lookup gives 0 and the expected 25 comes
            // from this entry.
            licenseStore.Counts["TLUS-1300"] = 25;

            Assert.Equal(25, CreateManager().GetMaxUserCount());
        }

        [Fact]
        public void EmergencyKey_IsUnlimited()
        {
            // A single-instance key that the test treats as an emergency key. With five users
            // enabled, a request for 1000 more must still pass.
            licenseStore.Keys.Add(Key("TEPS-1300-A", instanceCount: 1));
            userStore.EnabledUsers = 5;
            var manager = CreateManager();

            manager.GetFreeLicenseCount(out var isUnlimited);

            Assert.True(isUnlimited);
            // There is no assertion here; the test fails only if this call throws.
            manager.CheckForUser(1000);
        }

        [Fact]
        public void GetFreeLicenseCount_TakesEnabledUsersAndBlockedLicensesOff()
        {
            licenseStore.Keys.Add(Key("TPUD-1300-A"));
            licenseStore.Counts["TPUD-1222"] = 10;
            userStore.EnabledUsers = 3;
            cclucsStore.BlockedLicences = 2;

            // 10 seats, less 3 enabled users, less 2 blocked licences, leaves the expected 5 free.
            var free = CreateManager().GetFreeLicenseCount(out var isUnlimited);

            Assert.Equal(5, free);
            Assert.False(isUnlimited);
        }

        /// <summary>
        /// First row: 2 seats and 2 enabled users leave none free, so even 1 more is refused with
        /// NoFreeUserLicense. Second row: 4 seats less 2 users leaves 2, fewer than the 3 asked
        /// for, so the code is NotEnoughLicenses.
        /// </summary>
        [Theory]
        [InlineData(2, 2, 1, LicenseException.ErrorCodes.NoFreeUserLicense)]
        [InlineData(4, 2, 3, LicenseException.ErrorCodes.NotEnoughLicenses)]
        public void CheckForUser_RefusesWhenSeatsRunOut(int seats, int enabledUsers, int requested, LicenseException.ErrorCodes expected)
        {
            licenseStore.Keys.Add(Key("TPUD-1300-A"));
            licenseStore.Counts["TPUD-1222"] = seats;
            userStore.EnabledUsers = enabledUsers;

            var exception = Assert.Throws<LicenseException>(() => CreateManager().CheckForUser(requested));

            // ErrorCode is an int, so the expected enum value is cast before comparing.
            Assert.Equal((int)expected, exception.ErrorCode);
        }

        /// <summary>
        /// Backs ILicenseStore with a key list and two dictionaries. A lookup for an unknown key
        /// yields 0 seats instead of failing.
        /// </summary>
        private class FakeLicenseStore : ILicenseStore
        {
            public List<LicenseWmiModel> Keys { get; } = new List<LicenseWmiModel>();
            public Dictionary<string, int> Counts { get; } = new Dictionary<string, int>();
            public Dictionary<string, int> DemoCounts { get; } = new Dictionary<string, int>();

            public ProductStatusModel GetProductStatus(string license, string filter) => new ProductStatusModel();
            /// <summary>
            /// Hands out the live list, so keys added at any time are seen.
            /// </summary>
            public IEnumerable<LicenseWmiModel> GetLicenseModelList() => Keys;
            public int GetLicenseCount(string license) => Counts.TryGetValue(license, out var count) ? count : 0;
            public int GetDemoLicenseCount(string license) => DemoCounts.TryGetValue(license, out var count) ? count : 0;
            public void ResetCache() { }
        }

        private class FakeCclucsStore : ICclucsStore
        {
            public long BlockedLicences { get; set; }

            /// <summary>
            /// Ignores the product code, so every product reports the same blocked count.
            /// </summary>
            public GetLLicsModel GetLLics(string productCode) => new GetLLicsModel { BlockedLicences = BlockedLicences };
            public IEnumerable<HostCacheModel> GetHostCacheList() => new HostCacheModel[0];
            public bool GetTpUserExtEnable(string server) => false;
            public void SetTpUserExtEnable(string server, bool enable) { }
            public Task SyncCclucsAsync() => Task.FromResult(0);
            public void ResetCache() { }
        }

        /// <summary>
        /// Answers every user query with the enabled users, as many as set.
        /// </summary>
        private class FakeUserStore : IUserStore
        {
            public int EnabledUsers { get; set; }

            public IEnumerable<DirectoryEntry> GetUsers(string filter, IEnumerable<string> requestedProperties = null, string sortProperty = null)
            {
                // Ignores the filter and the properties. ToList builds the entries at once, one
                // per enabled user, with no directory behind them.
                return Enumerable.Range(0, EnabledUsers).Select(_ => new DirectoryEntry()).ToList();
            }

            public DirectoryEntry GetUser(string securityIdentifier) => null;
            public void DeleteUser(string securityIdentifier) { }
            public void ChangeEMailAddress(string emailAddress, DirectoryEntry userEntry) { }
            public void ChangeCbRoot(DirectoryEntry directoryEntry) { }
            public SearchResultCollection GetUsersCollection(string filter = null, List<string> requestedProperties = null, string sortProperty = null) => null;
            public string GetUserPath(string userPrincipalName) => null;
            public global::Enums.AdamUserState CheckUserState(string securityIdentifier) => global::Enums.AdamUserState.NotFound;
        }

        /// <summary>
        /// Only UserStore is set; every other store property returns null.
        /// </summary>
        private class FakeRepository : IRepository
        {
            public FakeRepository(IUserStore userStore)
            {
                UserStore = userStore;
            }

            public string Protocol { get; set; }
            public string ServerName { get; set; }
            public uint ServerPort { get; set; }
            public string PartitionName { get; set; }
            public string RdnUsers { get; set; }
            public string RdnDevices { get; set; }
            public string RdnServers { get; set; }
            public string UsersPath => null;
            public ILicenseServerStore LicenseServerStore => null;
            public IUserStore UserStore { get; }
            public IMobilePrintServerStore MobilePrintServerStore => null;
            public ICclucsStore CclucsStore => null;
            public ILicenseStore LicenseStore => null;
            public IActiveDirectoryStore ActiveDirectoryStore => null;
        }
    }
}
