/*
 * Object graph of the main configuration: where the AD LDS instance is, the impersonation switches
 * and the multi-tenancy flag, each held in a plain settable property.
 */
namespace Cyrarix.Common.Models
{
    /// <summary>
    /// MainConfiguration.xml, read and written with the XmlSerializer.
    /// </summary>
    public class MainConfiguration
    {
        /// <summary>
        /// The constructor fills all three sections. The serializer sets only the elements it
        /// finds, so a section absent from the file keeps an empty default object rather than being
        /// null.
        /// </summary>
        public MainConfiguration()
        {
            Adam = new AdamConfiguration();
            ImpersonationConfig = new ImpersonationConfiguration();
            UserConfig = new UserConfiguration();
        }

        /// <summary>
        /// Where the AD LDS instance is.
        /// </summary>
        public AdamConfiguration Adam { get; set; }
        public ImpersonationConfiguration ImpersonationConfig { get; set; }
        public UserConfiguration UserConfig { get; set; }
    }

    public class AdamConfiguration
    {
        public string Protocol { get; set; }
        public string ServerName { get; set; }
        /// <summary>
        /// The port is a uint, so a negative port cannot be held.
        /// </summary>
        public uint ServerPort { get; set; }
        public string PartitionName { get; set; }
    }

    public class ImpersonationConfiguration
    {
        public bool ImpersonationActive { get; set; }
        public bool IgnoreTrustDirection { get; set; }
    }

    public class UserConfiguration
    {
        public bool MultiTenancy { get; set; }
    }
}
