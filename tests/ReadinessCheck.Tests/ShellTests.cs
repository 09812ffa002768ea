using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Microsoft.Win32;
using ReadinessCheck.Readiness;
using ReadinessCheck.Readiness.RebootPending;
using ReadinessCheck.Readiness.ServerName;
using ReadinessCheck.Readiness.ValidateOS;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.ViewModel;
using ReadinessCheck.ViewModel.Interface;
using Xunit;

namespace ReadinessCheck.Tests
{
    public class ShellTests
    {
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void IsValid_WarningsPassAndAnyErrorFails(bool isServer, bool expected)
        {
            var log = new NullLog();
            var events = new RecordingEvents();
            var viewModel = new ReadinessCheckReadinessCheckViewModel(events, log);
            viewModel.AddCheck(new ServerName(new FakeMachine(), log, events));
            viewModel.AddCheck(new RebootReadinessCheck(new FakeMachine { RebootPending = true }, log, events));
            viewModel.AddCheck(new ValidateOS(new FakeMachine { Server = isServer }, log, events));
            viewModel.Configure();

            Assert.Equal(expected, viewModel.StartCheck(CancellationToken.None));
        }

        [Theory]
        [InlineData("SRV01", false, 0)]
        [InlineData("SRV01", true, 3010)]
        [InlineData("SRV-0123456789AB", false, 1603)]
        public void SilentRun_ExitCodeTellsTheResult(string serverName, bool rebootPending, int exitCode)
        {
            const string setup = @"SOFTWARE\DalroTo\Setup";
            using (var container = new WindsorContainer())
            {
                container.Register(
                    Component.For<SilentExecution>().Instance(new SilentExecution { IsSilent = true }),
                    Component.For<IEventAggregator>().ImplementedBy<EventAggregator>(),
                    Component.For<IMachineInformation>().Instance(new FakeMachine { Name = serverName, RebootPending = rebootPending }),
                    Component.For<ILoggingTool>().Instance(new NullLog()),
                    Component.For<ReadinessBase>().ImplementedBy<ServerName>(),
                    Component.For<ReadinessBase>().ImplementedBy<RebootReadinessCheck>(),
                    Component.For<IReadinessCheckViewModel>().ImplementedBy<ReadinessCheckReadinessCheckViewModel>(),
                    Component.For<ShellViewModel>());
                IoC.GetAllInstances = service => container.ResolveAll(service).Cast<object>();
                Registry.LocalMachine.DeleteSubKeyTree(setup, false);

                try
                {
                    Assert.Equal(exitCode, new App(container).Run());
                    // Only a valid run records its result for the installer.
                    Assert.Equal(exitCode != 1603, Registry.LocalMachine.OpenSubKey(setup)?.GetValue("ReadinessCheckResult") != null);
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(setup, false);
                }
            }
        }
    }
}
