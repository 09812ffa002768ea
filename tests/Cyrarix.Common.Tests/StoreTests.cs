using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Models.Enums;
using Xunit;

namespace Cyrarix.Common.Tests
{
    /// <summary>
    /// Starts the AD LDS stand-in (stubs/adlds/start.sh, fresh seed, found above the test
    /// assembly or in ADLDS_STUB_DIR) for the store tests and stops it afterwards.
    /// </summary>
    public sealed class DirectoryFixture : IDisposable
    {
        private readonly string runDir = Path.Combine(Path.GetTempPath(), "adlds-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string stubDir;

        public DirectoryFixture()
        {
            stubDir = Environment.GetEnvironmentVariable("ADLDS_STUB_DIR");
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); stubDir == null; dir = dir.Parent)
            {
                var candidate = Path.Combine((dir ?? throw new InvalidOperationException("stubs/adlds not found")).FullName, "stubs", "adlds");
                stubDir = File.Exists(Path.Combine(candidate, "start.sh")) ? candidate : null;
            }

            var output = Run("start.sh");
            Port = uint.Parse(output.Split('\n').First(line => line.StartsWith("ADLDS_PORT=")).Substring("ADLDS_PORT=".Length).Trim());
            LicenseStore = new LicenseStore();
            CclucsStore = new CclucsStore();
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

        public void Dispose()
        {
            Run("stop.sh", runDir);
        }

        private string Run(string script, string argument = "")
        {
            var start = new ProcessStartInfo("/bin/sh", $"\"{Path.Combine(stubDir, script)}\" {argument}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["ADLDS_RUN_DIR"] = runDir;
            start.EnvironmentVariables["ADLDS_PORT"] = "";
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, $"{script} failed");
                return output;
            }
        }
    }

    public class StoreTests : IClassFixture<DirectoryFixture>
    {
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
            using (var user = directory.Repository.UserStore.GetUser(Alice))
            {
                Assert.Equal("Alice Enabled", user.Properties["displayName"].Value);
            }
        }

        [Fact]
        public void GetUsers_WithLicenseManagersFilter_FindsTheEnabledUsers()
        {
            var users = directory.Repository.UserStore.GetUsers("(&(objectClass=User)(DalroTo-tpUserEnabled=TRUE))", new[] { "objectSid" }).ToList();

            Assert.Equal(3, users.Count);
            users.ForEach(user => user.Dispose());
        }

        [Fact]
        public void ChangeEMailAddress_WritesTheAddress()
        {
            using (var user = directory.Repository.UserStore.GetUser(Alice))
            {
                directory.Repository.UserStore.ChangeEMailAddress("alice.new@dalroto.local", user);
            }

            using (var user = directory.Repository.UserStore.GetUser(Alice))
            {
                Assert.Equal("alice.new@dalroto.local", user.Properties["DalroTo-cbeMailAddress"].Value);
            }
        }

        [Fact]
        public void DeleteUser_RemovesTheUser()
        {
            directory.Repository.UserStore.DeleteUser(Carol);

            Assert.Null(directory.Repository.UserStore.GetUser(Carol));
        }

        [Theory]
        [InlineData(Alice, global::Enums.AdamUserState.DalroToUser)]
        [InlineData("S-1-5-21-1-2-3-999", global::Enums.AdamUserState.NotFound)]
        [InlineData(Dave, global::Enums.AdamUserState.Disabled)]
        public void CheckUserState_TellsKnownMissingAndMarkedUsers(string sid, global::Enums.AdamUserState expected)
        {
            Assert.Equal(expected, directory.Repository.UserStore.CheckUserState(sid));
        }

        [Fact]
        public void GetLicenseUsage_LicenseServerRefuses_NoLicenseAndCountsFromDirectory()
        {
            var licenseManager = new LicenseManager(directory.LicenseStore, directory.CclucsStore, directory.Repository);

            var usage = licenseManager.GetLicenseUsage();

            Assert.Equal(LicenseType.NoLicense, usage.LicenseType);
            Assert.True(usage.UserActivatedButNoLicenses);
            Assert.True(usage.FreeLicenses < 1);
            Assert.Equal(3, usage.UsedLicenses);
            Assert.Equal(2, usage.UsedLicensesBlocked);
            Assert.Equal(1, usage.UsedLicensesNotBlocked);
        }
    }
}
