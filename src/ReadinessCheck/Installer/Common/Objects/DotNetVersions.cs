/*
 * Holds .NET Framework version strings; V2 includes a build number, while the others give only
 * major.minor.
 */
namespace Installer.Common.Objects
{
    public struct DotNetVersions
    {
        public static string V2 = "2.0.50727";
        public static string V3 = "3.0";
        public static string V35 = "3.5";
        public static string V4 = "4.0";
        public static string V45 = "4.5";
    }
}
