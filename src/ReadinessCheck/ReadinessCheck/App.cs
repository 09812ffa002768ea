using System;
using System.Linq;
using System.Windows;

using Caliburn.Micro;

using Castle.MicroKernel.Registration;
using Castle.Windsor;

using ReadinessCheck.Constants;
using ReadinessCheck.Readiness;
using ReadinessCheck.Readiness.FindWindowsUpdates;
using ReadinessCheck.Readiness.FindWindowsUpdates.Configuration;
using ReadinessCheck.Readiness.Interface;
using ReadinessCheck.Readiness.MembershipAndPermissions;
using ReadinessCheck.Readiness.RebootPending;
using ReadinessCheck.Readiness.RelatedProducts;
using ReadinessCheck.Readiness.RelatedProducts.Configuration;
using ReadinessCheck.Readiness.RolesAndFeatures;
using ReadinessCheck.Readiness.RolesAndFeatures.Configuration;
using ReadinessCheck.Readiness.ServerName;
using ReadinessCheck.Readiness.ValidateOS;
using ReadinessCheck.Tools.DomainValidator;
using ReadinessCheck.Tools.Interface;
using ReadinessCheck.Tools.Logger;
using ReadinessCheck.Tools.MachineInformation;
using ReadinessCheck.Tools.Process;
using ReadinessCheck.Tools.ProductHandler;
using ReadinessCheck.Tools.SoftwareHandler;
using ReadinessCheck.ViewModel;
using ReadinessCheck.ViewModel.Interface;

namespace ReadinessCheck
{
    /// <summary>
    /// Start of the tool: builds the container, then either runs the checks and the install
    /// without interaction ("/silent"; the exit code tells the result) or shows the shell.
    /// </summary>
    public class App : Application
    {
        private readonly IWindsorContainer _container;

        public App(IWindsorContainer container)
        {
            if (container == null) throw new ArgumentNullException("container");
            _container = container;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            using (var container = new WindsorContainer())
            {
                Register(container, new SilentExecution { IsSilent = IsSilentSwitch(args) });
                return new App(container).Run();
            }
        }

        /// <summary>
        /// True when the arguments hold "/silent" or "-silent", in any case.
        /// </summary>
        public static bool IsSilentSwitch(string[] args)
        {
            return args.Any(arg => arg.Equals("/silent", StringComparison.OrdinalIgnoreCase) || arg.Equals("-silent", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Registers the tools, the configurators, the checks in the order they run, and the view
        /// models, and points IoC at the container. A component registered before for the same
        /// service stays the one resolved.
        /// </summary>
        public static void Register(IWindsorContainer container, SilentExecution silentExecution)
        {
            container.Register(
                Component.For<SilentExecution>().Instance(silentExecution),
                Component.For<IEventAggregator>().ImplementedBy<EventAggregator>(),
                Component.For<IMachineInformation>().ImplementedBy<MachineInformation>(),
                Component.For<ILoggingTool>().ImplementedBy<CommonLogger>(),
                Component.For<IDomainValidator>().ImplementedBy<DomainValidator>(),
                Component.For<ISoftwareHandler>().ImplementedBy<SoftwareHandler>(),
                Component.For<IProductHandler>().ImplementedBy<ProductHandler>(),
                Component.For<IProcessHandler>().ImplementedBy<ProcessHandler>(),
                Component.For<IReadinessConfigurator<RelatedProducts>>().ImplementedBy<RelatedProductsConfigurator>(),
                Component.For<IReadinessConfigurator<FindWindowsUpdates>>().ImplementedBy<FindWindowsUpdatesConfigurator>(),
                Component.For<IReadinessConfigurator<RolesAndFeatureReadiness>>().ImplementedBy<RolesAndFeaturesConfigurator>());

            // 2008 R2 installs all features in one DISM call.
            var rolesAndFeatures = container.Resolve<IMachineInformation>().GetServerVersion() == ServerVersion.WindowsServer2008R2
                ? typeof(RolesAndFeatureReadiness2008R2)
                : typeof(RolesAndFeatureReadiness);
            container.Register(
                Component.For<ReadinessBase>().ImplementedBy<ServerName>(),
                Component.For<ReadinessBase>().ImplementedBy<ValidateOS>(),
                Component.For<ReadinessBase>().ImplementedBy<RebootReadinessCheck>(),
                Component.For<ReadinessBase>().ImplementedBy<MembershipAndPermissions>(),
                Component.For<ReadinessBase>().ImplementedBy<RelatedProducts>(),
                Component.For<ReadinessBase>().ImplementedBy<FindWindowsUpdates>(),
                Component.For<ReadinessBase>().ImplementedBy(rolesAndFeatures),
                Component.For<IReadinessCheckViewModel>().ImplementedBy<ReadinessCheckReadinessCheckViewModel>(),
                Component.For<IShell, ShellViewModel>().ImplementedBy<ShellViewModel>());

            IoC.GetAllInstances = service => container.ResolveAll(service).Cast<object>();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var shell = _container.Resolve<ShellViewModel>();
            if (_container.Resolve<SilentExecution>().IsSilent)
            {
                // Ends with Shutdown(exit code), which Run returns.
                shell.SilentCheckAndInstall();
                return;
            }

            ShowShell(shell);
        }

        /// <summary>
        /// The views are XAML, which is not built here: a bare window holds the shell, and closing
        /// it ends the tool.
        /// </summary>
        private void ShowShell(ShellViewModel shell)
        {
            MainWindow = new Window { Title = "Readiness Check", DataContext = shell };
            MainWindow.Show();
        }
    }
}
