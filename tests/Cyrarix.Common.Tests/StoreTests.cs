/*
 * Runs the real user store and LicenseManager against the AdLdsStandIn directory, reached over
 * LDAP on 127.0.0.1. DirectoryFixture starts the directory and then wires a Repository with real
 * licence stores to its port. xUnit shares one fixture across all of StoreTests, so changes a test
 * makes stay for the tests after it, such as a written address or a deleted user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Models.Enums;
using Tests.Shared;
using Xunit;

namespace Cyrarix.Common.Tests
{
    /// <summary>
    /// The AD LDS stand-in for the store tests, and the repository pointed at it.
    /// </summary>
    public sealed class DirectoryFixture : IDisposable
    {
        /// <summary>
        /// Started in the field initializer, before the constructor reads its port.
        /// </summary>
        private readonly AdLdsStandIn directory = new AdLdsStandIn();

        public DirectoryFixture()
        {
            Port = directory.Port;
            LicenseStore = new LicenseStore();
            CclucsStore = new CclucsStore();
            // The last constructor argument is null. Protocol, host, port and partition are set
            // afterwards through the object initializer.
            Repository = new Repository.Repository(new ConfigurationService(), LicenseStore, CclucsStore, null)
            {
                Protocol = "LDAP",
                ServerName = "127.0.0.1",
                ServerPort = Port,
                PartitionName = "DC=dalroto,DC=local"
            };
        }

        public uint Port { get; }
        public Repository.Repository Repository { get; }
        public LicenseStore LicenseStore { get; }
        public CclucsStore CclucsStore { get; }

        public void Dispose() => directory.Dispose();
    }

    public class StoreTests : IClassFixture<DirectoryFixture>
    {
        /// <summary>
        /// SIDs of seeded users; the user store looks users up by SID.
        /// </summary>
        private const string Alice = "S-1-5-21-1000000000-2000000000-3000000000-1101";
        private const string Carol = "S-1-5-21-1000000000-2000000000-3000000000-1103";
        private const string Dave = "S-1-5-21-1000000000-2000000000-3000000000-1104";
        private readonly DirectoryFixture directory;

        public StoreTests(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        [Fact]
        public void GetUser_FindsTheUserBySid()
        {
            // GetUser returns a DirectoryEntry, and each test disposes it after reading.
            using (var user = directory.Repository.UserStore.GetUser(Alice))
            {
                Assert.Equal("Alice Enabled", user.Properties["displayName"].Value);
            }
        }

        [Fact]
        public void GetUsers_WithLicenseManagersFilter_FindsTheEnabledUsers()
        {
            // Only objectSid is requested, and three seeded users match the enabled filter.
            var users = directory.Repository.UserStore.GetUsers("(&(objectClass=User)(DalroTo-tpUserEnabled=TRUE))", new[] { "objectSid" }).ToList();

            Assert.Equal(3, users.Count);
            // The caller disposes each returned entry.
            users.ForEach(user => user.Dispose());
        }

        [Fact]
        public void ChangeEMailAddress_WritesTheAddress()
        {
            using (var user = directory.Repository.UserStore.GetUser(Alice))
            {
                directory.Repository.UserStore.ChangeEMailAddress("alice.new@dalroto.local", user);
            }

            // A fresh lookup, so the check sees what reached the directory and not the entry the
            // address was written through.
            using (var user = directory.Repository.UserStore.GetUser(Alice))
            {
                Assert.Equal("alice.new@dalroto.local", user.Properties["DalroTo-cbeMailAddress"].Value);
            }
        }

        [Fact]
        public void DeleteUser_RemovesTheUser()
        {
            // The deletion lasts for the rest of the shared fixture.
            directory.Repository.UserStore.DeleteUser(Carol);

            Assert.Null(directory.Repository.UserStore.GetUser(Carol));
        }

        [Theory]
        [InlineData(Alice, global::Enums.AdamUserState.DalroToUser)]
        [InlineData("S-1-5-21-1-2-3-999", global::Enums.AdamUserState.NotFound)]
        [InlineData(Dave, global::Enums.AdamUserState.Disabled)]
        public void CheckUserState_TellsKnownMissingAndMarkedUsers(string sid, global::Enums.AdamUserState expected)
        {
            // The rows cover a seeded user, an SID the directory does not hold, and a seeded user
            // expected to be Disabled.
            Assert.Equal(expected, directory.Repository.UserStore.CheckUserState(sid));
        }

        [Fact]
        public void GetLicenseUsage_LicenseServerRefuses_NoLicenseAndCountsFromDirectory()
        {
            // Real licence stores: the licence server refuses here, so the type is NoLicense while
            // the usage counts still come from the directory.
            var licenseManager = new LicenseManager(directory.LicenseStore, directory.CclucsStore, directory.Repository);

            var usage = licenseManager.GetLicenseUsage();

            Assert.Equal(LicenseType.NoLicense, usage.LicenseType);
            Assert.True(usage.UserActivatedButNoLicenses);
            Assert.True(usage.FreeLicenses < 1);
            // The 3 used licences split into 2 blocked plus 1 not blocked.
            Assert.Equal(3, usage.UsedLicenses);
            Assert.Equal(2, usage.UsedLicensesBlocked);
            Assert.Equal(1, usage.UsedLicensesNotBlocked);
        }
    }
}
