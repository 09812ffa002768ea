/*
 * Defines the Windows roles and features as four static lists of RoleAndFeatureDTO: a base list,
 * plus lists named for Windows Server 2008 R2, Windows Server 2012 or newer, and servers that are
 * not core installations. Each entry pairs display text and a unique name with a DismFeatures
 * constant. The lists are created once, when the class is first used. Each getter returns the same
 * mutable List every time, so a change made through one caller is seen by all others.
 */
using System.Collections.Generic;
using Installer.Common.Objects;
using Installer.Common.System;

namespace ReadinessCheck.Readiness.RolesAndFeatures.Configuration
{
    public static class RolesAndFeaturesConstants
    {
        /// <summary>
        /// Thirteen entries with no operating system named. Two entries both read "Web Server" in
        /// their display text but differ in unique name (Web-Server and Web-WebServer) and in DISM
        /// constant.
        /// </summary>
        public static List<RoleAndFeatureDTO> RolesAndFeaturesBase { get; } = new List<RoleAndFeatureDTO>
        {
            new RoleAndFeatureDTO("Web Server (IIS)", "Web-Server", DismFeatures.IIS_WEBSERVERROLE),
            new RoleAndFeatureDTO("ISAPI Filters", "Web-ISAPI-Filter", DismFeatures.IIS_ISAPIFILTER),
            new RoleAndFeatureDTO("ISAPI Extensions", "Web-ISAPI-Ext", DismFeatures.IIS_ISAPIEXTENSION),
            new RoleAndFeatureDTO("Active Directory module for Windows PowerShell", "RSAT-AD-PowerShell", DismFeatures.ACTIVEDIRECTORY_POWERSHELL),
            new RoleAndFeatureDTO("Application Development", "Web-App-Dev", DismFeatures.IIS_APPLICATIONDEVELOPMENT),
            new RoleAndFeatureDTO("Active Directory Lightweight Directory Services", "ADLDS", DismFeatures.DIRECTORYSERVICES_ADAM),
            new RoleAndFeatureDTO("Management Service", "Web-Mgmt-Service", DismFeatures.IIS_MANAGEMENTSERVICE),
            new RoleAndFeatureDTO("Performance", "Web-Performance", DismFeatures.IIS_PERFORMANCE),
            new RoleAndFeatureDTO("Security", "Web-Security", DismFeatures.IIS_SECURITY),
            new RoleAndFeatureDTO("Web Server", "Web-WebServer", DismFeatures.IIS_WEBSERVER),
            new RoleAndFeatureDTO("Windows Authentication", "Web-Windows-Auth", DismFeatures.IIS_WINDOWSAUTHENTICATION),
            new RoleAndFeatureDTO("Static Content", "Web-Static-Content", DismFeatures.IIS_STATICCONTENT),
            new RoleAndFeatureDTO("Default Document", "Web-Default-Doc", DismFeatures.IIS_DEFAULTDOCUMENT),
        };

        /// <summary>
        /// Four entries: .NET Framework 3.5 core, Common HTTP Features, and the ASP.NET 3.5 and
        /// .NET Extensibility 3.5 features of the web server.
        /// </summary>
        public static List<RoleAndFeatureDTO> RolesAndFeatureForWindowsServer2008R2 { get; } = new List<RoleAndFeatureDTO>
        {
            new RoleAndFeatureDTO(".NET Framework 3.5 (includes .NET 2.0 and 3.0", "NET-Framework-Core", DismFeatures.NETFX3),
            new RoleAndFeatureDTO("Common HTTP Features", "Web-Common-Http", DismFeatures.IIS_COMMONHTTPFEATURES),
            new RoleAndFeatureDTO("ASP.NET 3.5", "Web-Asp-Net", DismFeatures.IIS_ASPNET),
            new RoleAndFeatureDTO(".NET Extensibility 3.5", "Web-Net-Ext", DismFeatures.IIS_NETFXEXTENSIBILITY),
        };

        /// <summary>
        /// Six entries: the ASP.NET and .NET extensibility features whose unique names end in 45,
        /// PowerShell, and the three remote server administration tool sets.
        /// </summary>
        public static List<RoleAndFeatureDTO> RolesAndFeatureForWindowsServer2012OrNewer { get; } = new List<RoleAndFeatureDTO>()
        {
            new RoleAndFeatureDTO("Asp.Net 4.7", "Web-Asp-Net45", DismFeatures.IIS_ASPNET45),
            new RoleAndFeatureDTO(".Net Extensibility 4.7", "Web-Net-Ext45", DismFeatures.IIS_NETFXEXTENSIBILITY45),
            new RoleAndFeatureDTO("Windows PowerShell 5.1", "PowerShell", DismFeatures.MICROSOFTWINDOWSPOWERSHELL),
            new RoleAndFeatureDTO("Role Administration Tools", "RSAT-Role-Tools", DismFeatures.SERVERMANAGER_CORE_RSAT_ROLE_TOOLS),
            new RoleAndFeatureDTO("Remote Server Administration Tools", "RSAT", DismFeatures.SERVERMANAGER_CORE_RSAT),
            new RoleAndFeatureDTO("AD DS and AD LDS Tools", "RSAT-AD-Tools", DismFeatures.RSAT_AD_TOOLS_FEATURE),
        };

        /// <summary>
        /// Three IIS management tool entries, grouped in a list named for servers that are not core
        /// installations.
        /// </summary>
        public static List<RoleAndFeatureDTO> RolesAndFeatureNoCoreServer { get; } = new List<RoleAndFeatureDTO>()
        {
            new RoleAndFeatureDTO("Management Tools", "Web-Mgmt-Tools", DismFeatures.IIS_WEBSERVERMANAGEMENTTOOLS),
            new RoleAndFeatureDTO("IIS Management Scripts and Tools", "Web-Scripting-Tools", DismFeatures.IIS_MANAGEMENTSCRIPTINGTOOLS),
            new RoleAndFeatureDTO("IIS Management Console ", "Web-Mgmt-Console", DismFeatures.IIS_MANAGEMENTCONSOLE),
        };
    }
}
