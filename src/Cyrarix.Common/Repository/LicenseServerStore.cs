using System.DirectoryServices;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Interfaces;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// The licence server entry (class DalroTo-LicenseServer) in the AD LDS partition.
    /// </summary>
    public class LicenseServerStore : ILicenseServerStore
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IRepository repository;

        public LicenseServerStore(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// The first licence server entry, or null when none is registered.
        /// </summary>
        public DirectoryEntry GetLicenseServers()
        {
            logger.Trace("GetLicenseServers ... entering");
            try
            {
                return FindOne(repository, Constants.AdLds.LicenseServer.ClassName);
            }
            finally
            {
                logger.Trace("GetLicenseServers ... leaving");
            }
        }

        /// <summary>
        /// The first entry of the object class anywhere in the partition, or null.
        /// </summary>
        internal static DirectoryEntry FindOne(IRepository repository, string className)
        {
            using (var root = new DirectoryEntry(Repository.GetPath(repository, null)))
            using (var searcher = new DirectorySearcher(root, $"(objectClass={className})"))
            {
                var result = searcher.FindOne();
                return result == null ? null : new DirectoryEntry(result.Path);
            }
        }
    }
}
