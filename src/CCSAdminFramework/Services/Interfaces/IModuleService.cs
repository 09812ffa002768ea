namespace CCSAdminFramework.Services.Interfaces
{
    using CCSAdminFramework.Models;
    using Cyrarix.Common.Models;

    using System.Collections.Generic;
    using System.Web;

    /// <summary>
    /// The control panel's view of the module catalogue (tpscp.xml), as the configuration service
    /// loaded it.
    /// </summary>
    public interface IModuleService
    {
        CpModel CPModel { get; }

        CPExtendedFilesModel GetGadgets(HttpContextBase httpContext);

        CPExtendedFilesModel GetControlPanelView(string cpAppId, HttpContextBase httpContext);

        App GetApplication(string cpAppId);

        List<CpAspectModel> GetAspects(string cpAppId);

        List<Module> GetModules();

        CPModuleVersionList GetPackageVersion();

        CPSettingsModel GetSettings();

        string[] GetUserRoles(HttpContextBase httpContext);
    }
}
