/*
 * Collects Windows optional feature names, each already prefixed with the /FeatureName: switch so
 * that one string can stand as a whole DISM argument. The struct has no instance members, and
 * every value lives in a public static field that callers read by name.
 */
namespace Installer.Common.Objects
{
    /// <summary>
    /// Every field is static and not readonly, so an assignment anywhere in the process changes the
    /// value that every later reader sees. If a value is ever edited, keep the '/FeatureName:'
    /// prefix intact, since nothing here adds it.
    /// </summary>
    public struct DismFeatures
    {
        /// <summary>
        /// Each value is '/FeatureName:' followed by the feature name exactly as DISM lists it, so
        /// the spelling and hyphens after the colon must stay as written.
        /// </summary>
        public static string ACTIVEDIRECTORY_POWERSHELL = "/FeatureName:ActiveDirectory-PowerShell";
        public static string COREFILER = "/FeatureName:CoreFileServer";
        public static string DESKTOP_EXPERIENCE = "/FeatureName:DesktopExperience";
        public static string DIRECTORYSERVICES_ADMINCENTER = "/FeatureName:DirectoryServices-AdministrativeCenter";
        public static string DIRECTORYSERVICES_ADAM = "/FeatureName:DirectoryServices-ADAM";
        public static string DIRECTORYSERVICES_ADAMTOOLS = "/FeatureName:DirectoryServices-ADAM-Tools";
        public static string DIRECTORYSERVICES_DC_TOOLS = "/FeatureName:DirectoryServices-DomainController-Tools";
        public static string INKSUPPORT = "/FeatureName:InkSupport";
        public static string MICROSOFTWINDOWSPOWERSHELL = "/FeatureName:MicrosoftWindowsPowerShell";
        public static string NETFX3 = "/FeatureName:NetFx3";
        public static string RSAT_NIS = "/FeatureName:RSAT-NIS";
        public static string RSAT_AD_TOOLS_FEATURE = "/FeatureName:RSAT-AD-Tools-Feature";
        public static string SERVERMANAGER_CORE_RSAT = "/FeatureName:ServerManager-Core-RSAT";
        public static string SERVERMANAGER_CORE_RSAT_ROLE_TOOLS = "/FeatureName:ServerManager-Core-RSAT-Role-Tools";
        /// <summary>
        /// The IIS group runs from here to IIS_WMICOMPATIBILITY. Each entry is an independent
        /// string, and nothing in this struct records which feature depends on which, so any order
        /// for enable calls has to come from the caller.
        /// </summary>
        public static string IIS_APPLICATIONDEVELOPMENT = "/FeatureName:IIS-ApplicationDevelopment";
        public static string IIS_ASPNET = "/FeatureName:IIS-ASPNET";
        public static string IIS_ASPNET45 = "/FeatureName:IIS-ASPNET45";
        public static string IIS_BASICAUTHENTICATION = "/FeatureName:IIS-BasicAuthentication";
        public static string IIS_COMMONHTTPFEATURES = "/FeatureName:IIS-CommonHttpFeatures";
        public static string IIS_DEFAULTDOCUMENT = "/FeatureName:IIS-DefaultDocument";
        public static string IIS_DIRECTORYBROWSING = "/FeatureName:IIS-DirectoryBrowsing";
        public static string IIS_HTTPCOMPRESSION_DYNAMIC = "/FeatureName:IIS-HttpCompressionDynamic";
        public static string IIS_HTTPCOMPRESSION_STATIC = "/FeatureName:IIS-HttpCompressionStatic";
        /// <summary>
        /// The identifier and the value use different wording: the string passed on is
        /// IIS-HealthAndDiagnostics, so search by the value, not the identifier, when matching DISM
        /// output.
        /// </summary>
        public static string IIS_HEALTHANDDYNAMICS = "/FeatureName:IIS-HealthAndDiagnostics";
        public static string IIS_HTTPERRORS = "/FeatureName:IIS-HttpErrors";
        public static string IIS_HTTPLOGGING = "/FeatureName:IIS-HttpLogging";
        public static string IIS_IIS6MGMTCOMPATIBILITY = "/FeatureName:IIS-IIS6ManagementCompatibility";
        public static string IIS_ISAPIEXTENSION = "/FeatureName:IIS-ISAPIExtensions";
        public static string IIS_ISAPIFILTER = "/FeatureName:IIS-ISAPIFilter";
        public static string IIS_LEGACYSCRIPTS = "/FeatureName:IIS-LegacyScripts";
        public static string IIS_LEGACYSNAPIN = "/FeatureName:IIS-LegacySnapIn";
        public static string IIS_MANAGEMENTCONSOLE = "/FeatureName:IIS-ManagementConsole";
        public static string IIS_MANAGEMENTSERVICE = "/FeatureName:IIS-ManagementService";
        public static string IIS_MANAGEMENTSCRIPTINGTOOLS = "/FeatureName:IIS-ManagementScriptingTools";
        public static string IIS_METABASE = "/FeatureName:IIS-Metabase";
        public static string IIS_NETFXEXTENSIBILITY = "/FeatureName:IIS-NetFxExtensibility";
        public static string IIS_NETFXEXTENSIBILITY45 = "/FeatureName:IIS-NetFxExtensibility45";
        public static string IIS_PERFORMANCE = "/FeatureName:IIS-Performance";
        public static string IIS_REQUESTFILTERING = "/FeatureName:IIS-RequestFiltering";
        public static string IIS_REQUESTMONITOR = "/FeatureName:IIS-RequestMonitor";
        public static string IIS_SECURITY = "/FeatureName:IIS-Security";
        public static string IIS_STATICCONTENT = "/FeatureName:IIS-StaticContent";
        public static string IIS_WEBSERVER = "/FeatureName:IIS-WebServer";
        public static string IIS_WEBSERVERMANAGEMENTTOOLS = "/FeatureName:IIS-WebServerManagementTools";
        public static string IIS_WEBSERVERROLE = "/FeatureName:IIS-WebServerRole";
        public static string IIS_WINDOWSAUTHENTICATION = "/FeatureName:IIS-WindowsAuthentication";
        public static string IIS_WMICOMPATIBILITY = "/FeatureName:IIS-WMICompatibility";
        /// <summary>
        /// The last three entries carry the WAS- prefix rather than IIS-, though they sit in the
        /// same flat list as the IIS group.
        /// </summary>
        public static string WAS_CONFIG_API = "/FeatureName:WAS-ConfigurationAPI";
        public static string WAS_PROCESSMODEL = "/FeatureName:WAS-ProcessModel";
        public static string WAS_WINACTIVATIONSERVICE = "/FeatureName:WAS-WindowsActivationService";

    }
}
