/*
 * Declares licence management: licence info, usage and product status, user-count checks in
 * synchronous and Task forms, free and maximum user counts, reusable licences, licence servers,
 * the host cache, a per-server TPUserExt switch and a cache reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrarix.Common.Models;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Services.Interfaces
{
    public interface ILicenseManager
    {
        LicenseInfo GetLicenseInfo();
        LicenseModel GetLicenseUsage();
        ProductStatusModel GetProductStatus();
        void CheckForUser(int userCount);
        Task CheckForUserAsync(int userCount);
        /// <summary>
        /// Returns the free count and reports through the out flag whether the licence is
        /// unlimited.
        /// </summary>
        int GetFreeLicenseCount(out bool isUnlimitedLicense);
        List<long> GetNextReusableLicensesList();
        IEnumerable<LicenseServer> GetLicenseServerList();
        bool GetTpUserExtEnable(string server);
        void SetTpUserExtEnable(string server, bool enable);
        IEnumerable<HostCacheModel> GetHostCacheModelList();
        int GetMaxUserCount();
        void ResetCache();
    }
}
