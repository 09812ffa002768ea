/*
 * Boots the REST host and sets its process-wide behavior. Application_Start loads an optional NLog
 * configuration, builds the Windsor container and maps three URL prefixes to WCF REST service
 * contracts whose implementations come from that container. The container is built lazily, either
 * by Application_Start or by the first read of Container. It holds singleton stores and managers
 * that are shared by the transient service objects. Init overwrites private session-state fields
 * so that sessions use a configured application name, and Application_Error turns an unhandled
 * exception into the same XML response envelope the services return.
 */
using Cyrarix.Common.DTOs;
using Cyrarix.Common.Services.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Routing;
using System.Web.SessionState;
using Cyrarix.Common.Logging;
using CCSREST.Services.Interfaces;
using Castle.Facilities.Startable;
using Castle.Facilities.WcfIntegration;
using Castle.Facilities.WcfIntegration.Rest;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Repository;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services;
using NLog;
using NLog.Config;

namespace CCSREST
{
    public class Global : HttpApplication, IContainerAccessor
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        
        // Fields
        private WindsorContainer container;
        // Methods
        private void Application_End(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles an exception that escapes request processing. The error becomes a ResponseModel
        /// whose ErrorMessage comes from FillErrorMessageByException, and that model is serialized
        /// as XML and written as the response body, so clients see the same envelope as an error a
        /// service caught itself.
        /// </summary>
        private void Application_Error(object sender, EventArgs e)
        {
            logger.Trace("Application_Error ... entering");
            var ex = Server.GetLastError();
            var responseModel = new ResponseModel { ErrorMessage = GlobalFunctions.FillErrorMessageByException(ex) };
            var xElement = XMLConverter.ToXElement(responseModel);
            
            var ctx = HttpContext.Current;
            ctx.Response.Write(xElement.ToString());
            ctx.Response.End();
            // Abandoning the session drops its values, such as the impersonation handle that
            // Auth.Login stores, so later requests in that session cannot use them.
            if (ctx.Session != null) ctx.Session.Abandon();
            // Clearing the error keeps ASP.NET from replacing the written XML with its own error
            // page.
            ctx.Server.ClearError();

            logger.Trace("Application_Error ... leaving");
        }                  

        private void Application_Start(object sender, EventArgs e)
        {
            logger.Trace("Application_Start ... entering");

            // NLog is reconfigured from NLog.config in the settings folder only when that file
            // exists; otherwise the configuration NLog already loaded stays in effect.
            var programDataRootPath = ConfigurationService.GetDefaultSettingsPathEx();
            var nLogConfigPath = Path.Combine(programDataRootPath, "NLog.config");
            if (File.Exists(nLogConfigPath))
            {
                LogManager.Configuration = new XmlLoggingConfiguration(nLogConfigPath);
            }

            // Reading the Container property may already have built the container, so it is
            // created here only if it is still missing.
            if (container == null)
            {
                ConfigureContainer();
            }

            RegisterRoutes();

            logger.Trace("Application_Start ... leaving");
        }

        /// <summary>
        /// Builds and fills the container. Configuration, repository, stores and managers are
        /// singletons, created once and shared by every request, while the three service
        /// implementations are transient. Nothing here guards against a second call, which would
        /// replace the container, so both callers test for null first.
        /// </summary>
        private void ConfigureContainer()
        {
            container = new WindsorContainer();
            // The Startable facility makes StartUsingMethod below take effect:
            // ConfigurationService.Initialize is called when the component starts, so settings are
            // loaded at startup rather than on first resolution.
            var windsorContainer = container.AddFacility<StartableFacility>()
                .AddFacility<WcfFacility>();

            // Initialize configuration at startup
            windsorContainer.Register(Component.For<IConfigurationService>()
                .ImplementedBy<ConfigurationService>()
                .StartUsingMethod(m => m.Initialize).LifestyleSingleton());

            // Register repository as singleton
            container.Register(Component.For<IRepository>()
                .ImplementedBy<Repository>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<IActiveDirectoryStore>()
                .ImplementedBy<ActiveDirectoryStore>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<ILicenseServerStore>()
                .ImplementedBy<LicenseServerStore>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<IUserStore>()
                .ImplementedBy<UserStore>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<IMobilePrintServerStore>()
                .ImplementedBy<MobilePrintServerStore>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<ILicenseStore>()
                .ImplementedBy<LicenseStore>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<ICclucsStore>()
                .ImplementedBy<CclucsStore>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<IUserManagementService>()
                .ImplementedBy<UserManagementService>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<ILicenseManager>()
                .ImplementedBy<LicenseManager>()
                .LifestyleSingleton()
                );

            container.Register(Component.For<IFarmManagementService>()
                .ImplementedBy<FarmManagementService>()
                .LifestyleSingleton());

            // Unlike the components above, these are transient: each resolution of IAuth, IUser or
            // ITpmps creates a new instance wired to the shared singletons.
            container.Register(Component.For<IAuth>()
                .ImplementedBy<Services.Auth>()
                .LifestyleTransient());

            container.Register(Component.For<IUser>()
                .ImplementedBy<Services.User>()
                .LifestyleTransient());

            container.Register(Component.For<ITpmps>()
                .ImplementedBy<Services.TPMPS>()
                .LifestyleTransient());
        }

        /// <summary>
        /// Maps each URL prefix to a service contract. Requests under Auth, User and TPMPS are
        /// served by REST hosts from WindsorServiceHostFactory, which resolve the implementation
        /// registered for the given interface. Adding a service therefore needs both a registration
        /// in ConfigureContainer and a route here.
        /// </summary>
        private static void RegisterRoutes()
        {
            logger.Trace("RegisterRoutes ... entering");

            var route = new ServiceRoute("Auth", new WindsorServiceHostFactory<RestServiceModel>(), typeof(IAuth));
            RouteTable.Routes.Add(route);

            route = new ServiceRoute("User", new WindsorServiceHostFactory<RestServiceModel>(), typeof (IUser));
            RouteTable.Routes.Add(route);

            // Templates are relative to the prefix; for example, the TPMPS template
            // DalroTo/RegistrationState is reached at TPMPS/DalroTo/RegistrationState under the
            // application root.
            route = new ServiceRoute("TPMPS", new WindsorServiceHostFactory<RestServiceModel>(), typeof (ITpmps));
            RouteTable.Routes.Add(route);

            logger.Trace("RegisterRoutes ... leaving");
        }

        private void Session_End(object sender, EventArgs e)
        {
        }

        private void Session_Start(object sender, EventArgs e)
        {
            logger.Trace("Session_Start ... entering");
            var sessionId = Session.SessionID;
            logger.Trace("Session_Start ... leaving");
        }        

        /// <summary>
        /// Machine.config can not be edited generally. So we change the establish value here.
        /// </summary>
        public override void Init()
        {
            // Runs for each HttpApplication instance after its modules exist, so the session
            // module can be found in Modules. When the ApplicationName setting is empty, nothing
            // is changed.
            logger.Trace("Init ... entering");

            // ReSharper disable once BaseMethodCallWithDefaultParameter
            base.Init();
            try
            {
                var configAppName = ConfigurationManager.AppSettings["ApplicationName"];
                if (!string.IsNullOrEmpty(configAppName))
                {
                    foreach (string module in Modules)
                    {
                        var sessionModule = Modules[module] as SessionStateModule;
                        if (sessionModule == null) continue;

                        // Session internals are reached through private System.Web fields. If a
                        // field is not found under this name, that module is skipped and the
                        // default session behavior remains.
                        var storeField = typeof (SessionStateModule).GetField("_store", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (storeField == null) continue;

                        var sessionStore = (SessionStateStoreProviderBase)storeField.GetValue(sessionModule);

                        // try in-proc:
                        if (sessionStore == null)
                        {
                            // With no store object, the private application id of the process's
                            // HttpRuntime instance is overwritten with the configured name.
                            var runtimeField = typeof(HttpRuntime).GetField("_theRuntime", BindingFlags.Static | BindingFlags.NonPublic);
                            if (runtimeField == null) continue;
                            var runtime = (HttpRuntime)runtimeField.GetValue(null);

                            var appIdField = typeof(HttpRuntime).GetField("_appDomainAppId", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (appIdField != null)
                            {
                                appIdField.SetValue(runtime, configAppName);
                            }
                        }
                        else
                        {
                            var sessionStoreType = sessionStore.GetType();
                            // Only the state-server store is handled, by setting its static
                            // s_uribase to the configured name; any other store type is left
                            // unchanged.
                            switch (sessionStoreType.Name)
                            {
                                case "OutOfProcSessionStateStore":
                                    var uriField = sessionStoreType.GetField("s_uribase", BindingFlags.NonPublic | BindingFlags.Static);
                                    if (uriField != null)
                                    {
                                        // Because the field is static, the target argument is
                                        // ignored and the change applies to that store type across
                                        // the process.
                                        uriField.SetValue(sessionStoreType, configAppName);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a reflection error does not stop the
                // application from starting; sessions then keep their default naming.
                logger.ErrorException(string.Empty, ex);
            }
            finally
            {
                logger.Trace("Init ... leaving");
            }
        }

        // Properties
        public IWindsorContainer Container
        {
            get
            {
                // Builds the container on first access if Application_Start has not already done
                // so.
                if (this.container == null)
                {
                    this.ConfigureContainer();
                }
                return this.container;
            }
        }
    }
}
