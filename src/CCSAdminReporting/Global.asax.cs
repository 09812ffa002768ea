/*
 * Configures the admin reporting MVC site at start, in the same order as the framework site. NLog
 * is reconfigured from the settings folder's NLog.config when present. One static Windsor
 * container is built with the configuration service, the repository, the directory and licence
 * stores, the licence manager and both reporting services as singletons, plus this assembly's
 * controllers. MVC's controller factory is then pointed at the container, and the default route is
 * mapped. Application_End disposes the container.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Castle.Facilities.Startable;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Interfaces;
using NLog;
using NLog.Config;
using CCSAdminReporting.Infrastructure;
using CCSAdminReporting.Services;
using CCSAdminReporting.Services.Interfaces;

namespace CCSAdminReporting
{
    public class Global : HttpApplication, IContainerAccessor
    {
        /// <summary>
        /// Static, so every application instance logs through the same logger.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        // One container for the application: the first instance creates it.
        private static WindsorContainer container;

        /// <summary>
        /// Exposes the static container to code that looks it up through IContainerAccessor.
        /// </summary>
        public IWindsorContainer Container
        {
            get { return container; }
        }

        private void Application_End(object sender, EventArgs e)
        {
            // No container exists if start failed before building it, hence the null check.
            container?.Dispose();
        }

        private void Application_Start(object sender, EventArgs e)
        {
            logger.Trace("Application_Start ... entering");

            // The static helper gives the settings folder without needing the container.
            var programDataRootPath = ConfigurationService.GetDefaultSettingsPathEx();
            var nLogConfigPath = Path.Combine(programDataRootPath, "NLog.config");
            // A missing file leaves NLog's current configuration in place.
            if (File.Exists(nLogConfigPath))
            {
                LogManager.Configuration = new XmlLoggingConfiguration(nLogConfigPath);
            }

            // The container is built once per static lifetime; later starts reuse it.
            if (container == null)
            {
                ConfigureContainer();
            }

            // Every controller, and the services in its constructor, is resolved through this
            // kernel.
            ControllerBuilder.Current.SetControllerFactory(new WindsorControllerFactory(container.Kernel));
            // Routes go into the global table that all requests use.
            RegisterRoutes(RouteTable.Routes);

            logger.Trace("Application_Start ... leaving");
        }

        private static void ConfigureContainer()
        {
            container = new WindsorContainer();
            // Must come before the registrations: it is what calls ConfigurationService.Initialize
            // on start.
            container.AddFacility<StartableFacility>();

            // Initialize configuration at startup (MainConfiguration.xml)
            container.Register(Component.For<IConfigurationService>()
                .ImplementedBy<ConfigurationService>()
                .StartUsingMethod(m => m.Initialize).LifestyleSingleton());

            // The reporting services and their dependencies, as the REST service registers them.
            container.Register(
                Component.For<IRepository>().ImplementedBy<Repository>().LifestyleSingleton(),
                Component.For<IActiveDirectoryStore>().ImplementedBy<ActiveDirectoryStore>().LifestyleSingleton(),
                Component.For<ILicenseStore>().ImplementedBy<LicenseStore>().LifestyleSingleton(),
                Component.For<ICclucsStore>().ImplementedBy<CclucsStore>().LifestyleSingleton(),
                Component.For<ILicenseManager>().ImplementedBy<LicenseManager>().LifestyleSingleton(),
                Component.For<IReportingService>().ImplementedBy<ReportingService>().LifestyleSingleton(),
                Component.For<IAdminReportingService>().ImplementedBy<AdminReportingService>().LifestyleSingleton());

            // Controllers are transient: MVC wants a new one per request; the factory releases them.
            container.Register(Classes.FromAssembly(typeof(Global).Assembly)
                .BasedOn<IController>()
                .LifestyleTransient());
        }

        /// <summary>
        /// Same route table as the framework site: unmatched parts fall back to CP, Index and no
        /// id.
        /// </summary>
        private static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests out of MVC.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Example: "/CP/Index/5" calls CP.Index with id "5"; an empty path also reaches
            // CP.Index.
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "CP", action = "Index", id = UrlParameter.Optional });
        }
    }
}
