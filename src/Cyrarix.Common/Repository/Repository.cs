using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Interfaces;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// The AD LDS connection (from MainConfiguration.Adam) and one instance of each store. The
    /// three directory stores are made here and read the connection from this instance; the WMI
    /// and Active Directory stores are handed in.
    /// </summary>
    public class Repository : IRepository, IRepositoryBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public Repository(IConfigurationService configurationService, ILicenseStore licenseStore, ICclucsStore cclucsStore, IActiveDirectoryStore activeDirectoryStore)
        {
            logger.Trace("Repository ... entering");

            var adam = configurationService.MainConfiguration?.Adam;
            if (adam != null)
            {
                Protocol = adam.Protocol;
                ServerName = adam.ServerName;
                ServerPort = adam.ServerPort;
                PartitionName = adam.PartitionName;
            }

            RdnUsers = "CN=Users";
            RdnDevices = "CN=Devices";
            RdnServers = "CN=Servers";

            LicenseStore = licenseStore;
            CclucsStore = cclucsStore;
            ActiveDirectoryStore = activeDirectoryStore;
            UserStore = new UserStore(this);
            LicenseServerStore = new LicenseServerStore(this);
            MobilePrintServerStore = new MobilePrintServerStore(this);

            logger.Info($"AD LDS: {GetPath(this, null)}");
            logger.Trace("Repository ... leaving");
        }

        public string Protocol { get; set; }
        public string ServerName { get; set; }
        public uint ServerPort { get; set; }
        public string PartitionName { get; set; }
        public string RdnUsers { get; set; }
        public string RdnDevices { get; set; }
        public string RdnServers { get; set; }

        /// <summary>
        /// Computed on each read, so a changed server, port or partition takes effect at once.
        /// </summary>
        public string UsersPath => GetPath(this, RdnUsers);

        public ILicenseServerStore LicenseServerStore { get; }
        public IUserStore UserStore { get; }
        public IMobilePrintServerStore MobilePrintServerStore { get; }
        public ICclucsStore CclucsStore { get; }
        public ILicenseStore LicenseStore { get; }
        public IActiveDirectoryStore ActiveDirectoryStore { get; }

        /// <summary>
        /// LDAP://server:port/rdn,partition, or the partition itself when rdn is empty.
        /// </summary>
        internal static string GetPath(IRepository repository, string rdn)
        {
            var dn = string.IsNullOrEmpty(rdn) ? repository.PartitionName : $"{rdn},{repository.PartitionName}";
            return $"{repository.Protocol}://{repository.ServerName}:{repository.ServerPort}/{dn}";
        }
    }
}
