/*
 * Runs each readiness check against the Fake machine, domain, product, software and process
 * classes, or against the real registry. It then checks the combined state, the messages and the
 * cancel events the check publishes. Run performs the configure-then-check sequence that every
 * test uses. Some tests create and delete keys under HKEY_LOCAL_MACHINE, and parallel test runs
 * are turned off for the whole assembly.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Installer.Common.Objects;
using Microsoft.Win32;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness;
using ReadinessCheck.Readiness.Events;
using ReadinessCheck.Readiness.FindWindowsUpdates;
using ReadinessCheck.Readiness.FindWindowsUpdates.Configuration;
using ReadinessCheck.Readiness.MembershipAndPermissions;
using ReadinessCheck.Readiness.RebootPending;
using ReadinessCheck.Readiness.RelatedProducts;
using ReadinessCheck.Readiness.RelatedProducts.Configuration;
using ReadinessCheck.Readiness.RolesAndFeatures;
using ReadinessCheck.Readiness.RolesAndFeatures.Configuration;
using ReadinessCheck.Readiness.ServerName;
using ReadinessCheck.Readiness.ValidateOS;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.MachineInformation;
using ReadinessCheck.Tools.Process;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReadinessCheck.Tests
{
    public class ChecksTests
    {
        /// <summary>
        /// Built per test instance, so the events a test counts are only its own.
        /// </summary>
        private readonly NullLog log = new NullLog();
        private readonly RecordingEvents events = new RecordingEvents();

        private static T Run<T>(T check) where T : ReadinessBase
        {
            check.ConfigureReadiness();
            // Never cancelled, so the check runs to its end.
            check.CheckReadiness(CancellationToken.None);
            return check;
        }

        [Theory]
        [InlineData("SRV-0123456789AB", ReadinessState.Error, 1)]
        [InlineData("SRV-0123456789A", ReadinessState.Ready, 0)]
        public void ServerName_LongerThan15IsErrorAndCancelsTheRun(string name, ReadinessState expected, int cancelEvents)
        {
            // The first name has 16 characters and the second 15. Only the 16-character name
            // fails, and its failure publishes one cancel event that is not a user cancel.
            var check = Run(new ServerName(new FakeMachine { Name = name }, log, events));

            Assert.Equal(expected, check.CombinedReadinessState);
            Assert.Equal(cancelEvents, events.Published.OfType<CancelShellOperationEvent>().Count(e => !e.UserCancel));
        }

        [Fact]
        public void ValidateOS_NonServerIsErrorAndCancelsTheRun()
        {
            var check = Run(new ValidateOS(new FakeMachine { Server = false }, log, events));

            Assert.Equal(ReadinessState.Error, check.CombinedReadinessState);
            Assert.Single(events.Published.OfType<CancelShellOperationEvent>());
        }

        [Theory]
        [InlineData(true, ReadinessState.Warning)]
        [InlineData(false, ReadinessState.Ready)]
        public void RebootReadinessCheck_PendingKeyInRegistryIsWarning(bool pending, ReadinessState expected)
        {
            // Clears all three pending-reboot markers first, so only the key this row creates
            // decides the result. Passing false means a missing key is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(WellKnownRegistryPaths.REBOOTREQUIRED, false);
            Registry.LocalMachine.DeleteSubKeyTree(WellKnownRegistryPaths.REBOOTPENDING, false);
            // The session manager key may be missing; OpenSubKey then gives null and nothing is
            // deleted.
            Registry.LocalMachine.OpenSubKey(WellKnownRegistryPaths.SESSIONMANAGER, true)?.DeleteValue("PendingFileRenameOperations", false);
            if (pending)
            {
                Registry.LocalMachine.CreateSubKey(WellKnownRegistryPaths.REBOOTPENDING).Close();
            }

            try
            {
                // The real MachineInformation, so the check reads the registry itself.
                var check = Run(new RebootReadinessCheck(new MachineInformation(), log, events));

                Assert.Equal(expected, check.CombinedReadinessState);
            }
            finally
            {
                // Removed even when an assertion fails, so the key does not carry into later runs.
                Registry.LocalMachine.DeleteSubKeyTree(WellKnownRegistryPaths.REBOOTPENDING, false);
            }
        }

        [Fact]
        public void MembershipAndPermissions_OffDomainIsError()
        {
            var check = Run(new MembershipAndPermissions(new FakeDomain { Membership = false }, log, events));

            Assert.Equal(ReadinessState.Error, check.CombinedReadinessState);
            Assert.Contains(Localization.TP_NODOMAIN, check.ReadinessErrorMessage);
        }

        [Fact]
        public void RelatedProducts_ConflictingProductIsError()
        {
            var products = new FakeProducts();
            // An installed product under the conflicting upgrade code. Its display name must
            // appear in the error message.
            products.Installed[UpgradeCodes.CorporateServer] = "Corporate Server";

            var check = Run(new RelatedProducts(new RelatedProductsConfigurator(), products, log, events, new FakeProcesses()));

            Assert.Equal(ReadinessState.Error, check.CombinedReadinessState);
            Assert.Contains("Corporate Server", check.ReadinessErrorMessage);
        }

        [Fact]
        public void FindWindowsUpdates_OneOfTheTwoKBsIsEnough()
        {
            var software = new FakeSoftware();
            software.Patches.Add(WindowsUpdateNumbers.Kb2600217PatchCode);
            const string engine = @"SOFTWARE\Microsoft\PowerShell\3\PowerShellEngine";
            // Written so that the check finds a PowerShell engine version; the finally block
            // removes it.
            using (var key = Registry.LocalMachine.CreateSubKey(engine))
            {
                key.SetValue("PowerShellVersion", "5.1.17763.1");
            }

            try
            {
                // On Windows Server 2008 R2 with only one of the two updates present, the check is
                // expected to be Ready.
                var machine = new FakeMachine { Version = ServerVersion.WindowsServer2008R2 };
                var check = Run(new FindWindowsUpdates(new FindWindowsUpdatesConfigurator(machine, software, log, events), log, events));

                Assert.Equal(ReadinessState.Ready, check.CombinedReadinessState);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(engine, false);
            }
        }

        private RolesAndFeatureReadiness RolesAndFeaturesWithWebServerMissing(FakeProcesses processes)
        {
            // Web-Server is reported missing, so the check has something to install.
            processes.MissingFeatures.Add("Web-Server");
            var configurator = new RolesAndFeaturesConfigurator(new FakeMachine(), log, events, processes);
            // Each check gets its own FakeMachine. The processes object is shared, so a test can
            // set exit codes before the run and read the installs after it.
            return Run(new RolesAndFeatureReadiness(configurator, log, new FakeMachine(), events));
        }

        [Fact]
        public void RolesAndFeatureReadiness_MissingFeatureIsWarning()
        {
            var check = RolesAndFeaturesWithWebServerMissing(new FakeProcesses());

            Assert.Equal(ReadinessState.Warning, check.CombinedReadinessState);
        }

        [Theory]
        [InlineData(0, ReadinessState.Ready)]
        [InlineData(3010, ReadinessState.Warning)]
        [InlineData(87, ReadinessState.Error)]
        public void RolesAndFeatureReadiness_InstallMapsTheDismExitCode(int exitCode, ReadinessState expected)
        {
            var processes = new FakeProcesses { InstallExitCode = exitCode };
            var check = RolesAndFeaturesWithWebServerMissing(processes);

            // Install runs after the check and changes the combined state from the Warning the
            // check left.
            check.Install();

            // Exactly one install call, carrying the /All option and the web server role.
            Assert.Equal(new[] { "/All " + DismFeatures.IIS_WEBSERVERROLE }, processes.Installs);
            Assert.Equal(expected, check.CombinedReadinessState);
        }

        [Fact]
        public void RolesAndFeatureReadiness_ShortDismOutputIsStillReportedAsError()
        {
            var processes = new FakeProcesses { InstallExitCode = 87, InstallOutput = "Error: 87" };
            var check = RolesAndFeaturesWithWebServerMissing(processes);

            check.Install();

            Assert.Equal(ReadinessState.Error, check.CombinedReadinessState);
            // Even a short output text is carried into an error message.
            Assert.Contains(check.AllReadinessStatesAndMessages, m => m.ErrorMessage.Contains("Error: 87"));
        }

        [Fact]
        public void ProcessHandler_PassesDismArgumentsOnAndStopsQuotes()
        {
            // The real ProcessHandler, running with no dism.exe present.
            var handler = new ProcessHandler(log);

            // dism.exe is not here, so an accepted argument ends at the missing file.
            var ex = Assert.Throws<FileNotFoundException>(() => handler.InstallRoleAndFeature(DismFeatures.IIS_WEBSERVERROLE, "/All "));
            Assert.Contains("dism.exe", ex.Message);
            // A name containing a quote gets -1 instead of FileNotFoundException, so it is refused
            // before any process would be started.
            Assert.Equal(-1, handler.InstallRoleAndFeature("IIS\" & calc", "/All ").ExitCode);
        }
    }
}
