/*
 * Declares CCLUCS access: licence data per product code, the host cache list, a per-server
 * TPUserExt switch, an asynchronous sync and a cache reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Repository.Interfaces
{
    public interface ICclucsStore
    {
        GetLLicsModel GetLLics(string productCode);
        IEnumerable<HostCacheModel> GetHostCacheList();
        bool GetTpUserExtEnable(string server);
        void SetTpUserExtEnable(string server, bool enable);
        Task SyncCclucsAsync();
        void ResetCache();
    }
}
