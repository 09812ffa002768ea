/*
 * Configures the admin framework's MVC site at start. It first loads NLog settings from the
 * settings folder when an NLog.config is there. It then builds one static Windsor container
 * holding the configuration service (initialised on start), the module service and this assembly's
 * controllers. Finally it points MVC's controller factory at that container and maps the default
 * route. Application_End disposes the container.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Castle.Facilities.Startable;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using CCSAdminFramework.Infrastructure;
using CCSAdminFramework.Services;
using CCSAdminFramework.Services.Interfaces;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Services;
using Cyrarix.Common.Services.Interfaces;
using NLog;
using NLog.Config;

namespace CCSAdminFramework
{
    public class Global : HttpApplication, IContainerAccessor
    {
        /// <summary>
        /// Shared by all instances of this class, like the container.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        // One container for the application: the first instance creates it.
        private static WindsorContainer container;

        /// <summary>
        /// Lets infrastructure that knows only IContainerAccessor reach the shared container.
        /// </summary>
        public IWindsorContainer Container
        {
            get { return container; }
        }

        private void Application_End(object sender, EventArgs e)
        {
            // The null check covers an end that comes before any container was built.
            container?.Dispose();
        }

        private void Application_Start(object sender, EventArgs e)
        {
            logger.Trace("Application_Start ... entering");

            // The folder comes from the configuration service's static helper, so it is known
            // before the container exists.
            var programDataRootPath = ConfigurationService.GetDefaultSettingsPathEx();
            var nLogConfigPath = Path.Combine(programDataRootPath, "NLog.config");
            // Without the file, NLog keeps whatever configuration it already has.
            if (File.Exists(nLogConfigPath))
            {
                LogManager.Configuration = new XmlLoggingConfiguration(nLogConfigPath);
            }

            // Builds the container only once, even if Application_Start runs again while the
            // static field is still set.
            if (container == null)
            {
                ConfigureContainer();
            }

            // Controllers are resolved from the kernel, so their constructor dependencies come
            // from the registrations below.
            ControllerBuilder.Current.SetControllerFactory(new WindsorControllerFactory(container.Kernel));
            RegisterRoutes(RouteTable.Routes);

            logger.Trace("Application_Start ... leaving");
        }

        private static void ConfigureContainer()
        {
            container = new WindsorContainer();
            // Needed for StartUsingMethod below: without the facility, Initialize would not be
            // called when the configuration service starts.
            container.AddFacility<StartableFacility>();

            // Initialize configuration at startup (MainConfiguration.xml and tpscp.xml)
            container.Register(Component.For<IConfigurationService>()
                .ImplementedBy<ConfigurationService>()
                .StartUsingMethod(m => m.Initialize).LifestyleSingleton());

            // One ModuleService for the site; its IConfigurationService constructor argument is
            // the singleton above.
            container.Register(Component.For<IModuleService>()
                .ImplementedBy<ModuleService>()
                .LifestyleSingleton());

            // Controllers are transient: MVC wants a new one per request; the factory releases them.
            container.Register(Classes.FromThisAssembly()
                .BasedOn<IController>()
                .LifestyleTransient());
        }

        private static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handlers bypass MVC routing.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Example: "/" becomes CP.Index with no id, and "/Account/LogOn" becomes
            // AccountController.LogOn.
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "CP", action = "Index", id = UrlParameter.Optional });
        }
    }
}
