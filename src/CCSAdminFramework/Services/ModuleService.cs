namespace CCSAdminFramework.Services
{
    using CCSAdminFramework.Models;
    using CCSAdminFramework.Services.Interfaces;
    using Cyrarix.Common;
    using Cyrarix.Common.ExceptionHandling;
    using Cyrarix.Common.Logging;
    using Cyrarix.Common.Models;
    using Cyrarix.Common.Services.Interfaces;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.Security;

    /// <summary>
    /// Reads the module catalogue the configuration service loaded at start. An application is
    /// known by the id of its module (one application per module). The files a module adds to
    /// the panel are those in the site folder Modules/&lt;module id&gt;/.
    /// </summary>
    public class ModuleService : IModuleService
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IConfigurationService configurationService;

        public ModuleService(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        public CpModel CPModel
        {
            get { return this.configurationService.Modules; }
        }

        public CPExtendedFilesModel GetGadgets(HttpContextBase httpContext)
        {
            logger.Trace("GetGadgets ... entering");
            var model = new CPExtendedFilesModel { FilePaths = new List<string>() };
            foreach (var gadget in this.CPModel.Gadgets.Where(g => g.Module != null))
            {
                model.FilePaths.AddRange(GetModuleFilePaths(gadget.Module, httpContext));
            }

            logger.Trace("GetGadgets ... leaving");
            return model;
        }

        /// <summary>
        /// An unknown application id throws the application not found config exception.
        /// </summary>
        public CPExtendedFilesModel GetControlPanelView(string cpAppId, HttpContextBase httpContext)
        {
            logger.Trace("GetControlPanelView ... entering");
            var app = this.GetApplication(cpAppId);
            if (app == null)
            {
                throw new ConfigException(ConfigException.ErrorCodes.APP_NOT_FOUND, new List<string> { cpAppId });
            }

            var model = new CPExtendedFilesModel { FilePaths = new List<string>() };
            if (app.Module != null)
            {
                model.FilePaths.AddRange(GetModuleFilePaths(app.Module, httpContext));
            }

            logger.Trace("GetControlPanelView ... leaving");
            return model;
        }

        public App GetApplication(string cpAppId)
        {
            logger.Trace("GetApplication ... entering");
            var app = this.CPModel.Apps.Find(a => string.Equals(a.ModuleId, cpAppId, StringComparison.OrdinalIgnoreCase));
            logger.Trace("GetApplication ... leaving");
            return app;
        }

        /// <summary>
        /// The aspects the application lists in its AspectIds; none for an unknown application.
        /// </summary>
        public List<CpAspectModel> GetAspects(string cpAppId)
        {
            logger.Trace("GetAspects ... entering");
            var app = this.GetApplication(cpAppId);
            var aspects = app == null
                ? new List<CpAspectModel>()
                : this.CPModel.Aspects.FindAll(aspect => app.AspectIds.Exists(id => string.Equals(id, aspect.Id, StringComparison.OrdinalIgnoreCase)));
            logger.Trace("GetAspects ... leaving");
            return aspects;
        }

        public List<Module> GetModules()
        {
            logger.Trace("GetModules ... entering");
            var modules = this.CPModel.Modules;
            logger.Trace("GetModules ... leaving");
            return modules;
        }

        /// <summary>
        /// One entry per application, named by its display name; the catalogue holds no address
        /// for a module, so Url stays empty.
        /// </summary>
        public CPModuleVersionList GetPackageVersion()
        {
            logger.Trace("GetPackageVersion ... entering");
            var versionList = new CPModuleVersionList();
            foreach (var app in this.CPModel.Apps)
            {
                versionList.cpModuleVerion.Add(new CPModuleVersion { Name = app.DisplayName ?? string.Empty });
            }

            logger.Trace("GetPackageVersion ... leaving");
            return versionList;
        }

        /// <summary>
        /// Script logging and the SharePoint connector stay off; the version is this assembly's.
        /// </summary>
        public CPSettingsModel GetSettings()
        {
            logger.Trace("GetSettings ... entering");
            var settings = new CPSettingsModel { Version = Core.GetVersion().Version };
            logger.Trace("GetSettings ... leaving");
            return settings;
        }

        public string[] GetUserRoles(HttpContextBase httpContext)
        {
            logger.Trace("GetUserRoles ... entering");
            var roles = Roles.GetRolesForUser(httpContext.User.Identity.Name);
            logger.Trace("GetUserRoles ... leaving");
            return roles;
        }

        private static IEnumerable<string> GetModuleFilePaths(Module module, HttpContextBase httpContext)
        {
            var virtualFolder = "~/Modules/" + module.Id;
            var folder = httpContext.Server.MapPath(virtualFolder);
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }

            return Directory.GetFiles(folder)
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
                .Select(file => VirtualPathUtility.ToAbsolute(virtualFolder + "/" + Path.GetFileName(file)));
        }
    }
}
