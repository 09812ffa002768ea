/*
 * Holds three version strings as plain settable properties, and nothing more.
 */
namespace Cyrarix.Common.Models
{
    public class VersionModel
    {
        public string Version { get; set; }
        public string CCSCommonVersion { get; set; }
        public string CCSWebCoreVersion { get; set; }
    }
}
