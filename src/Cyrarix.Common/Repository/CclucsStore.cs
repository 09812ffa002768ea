/*
 * Wraps WMI calls to the licence usage service. GetLLics answers are memoized per product code,
 * while the host-cache and setting reads query WMI afresh on every call. SetTpUserExtEnable writes
 * through the first instance found. SyncCclucsAsync runs Sync on a thread-pool task and, only when
 * it succeeds, clears the memo so that later GetLLics calls ask WMI again. Each public method logs
 * entering and leaving traces.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// The licence usage service (CCLUCS) of the licence server, through WMI (root\dalroto):
    /// GetLLics and Sync are its methods, TPUserExtEnable its setting, CCLUCSHostCache the hosts
    /// it has seen. A failed GetLLics counts as no blocked licence and none to reuse. GetLLics
    /// answers are cached until ResetCache.
    /// </summary>
    public class CclucsStore : ICclucsStore
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by product code. Entries stay until ResetCache, which SyncCclucsAsync calls after
        /// a successful sync.
        /// </summary>
        private readonly ConcurrentDictionary<string, GetLLicsModel> cache = new ConcurrentDictionary<string, GetLLicsModel>();

        public GetLLicsModel GetLLics(string productCode)
        {
            logger.Trace("GetLLics ... entering");
            try
            {
                // Under concurrent first calls GetOrAdd may run the factory more than once for a
                // key, but only one result is stored and returned to every caller. A failed call
                // caches its empty model too, so the failure sticks until ResetCache.
                return cache.GetOrAdd(productCode, key =>
                {
                    var result = Wmi.Invoke(Constants.Wmi.Cclucs.Name, Constants.Wmi.Cclucs.MethodGetLLics, new Dictionary<string, object> { { "ProductCode", key } });
                    var model = result == null ? new GetLLicsModel() : Wmi.ToModel<GetLLicsModel>(result);
                    // A missing list becomes an empty one, so callers can enumerate it without a
                    // null check. The cached model keeps this list.
                    model.NextReusableLicensesList = model.NextReusableLicensesList ?? new List<long>();
                    return model;
                });
            }
            finally
            {
                logger.Trace("GetLLics ... leaving");
            }
        }

        public IEnumerable<HostCacheModel> GetHostCacheList()
        {
            logger.Trace("GetHostCacheList ... entering");
            try
            {
                // ToList materialises the models before returning. Nothing is cached here, so each
                // call queries WMI again.
                return Wmi.Query(Constants.Wmi.CCLUCSHostCache.Name).Select(Wmi.ToModel<HostCacheModel>).ToList();
            }
            finally
            {
                logger.Trace("GetHostCacheList ... leaving");
            }
        }

        /// <summary>
        /// False when the service on the server (this machine when empty) has no such setting.
        /// </summary>
        public bool GetTpUserExtEnable(string server)
        {
            logger.Trace("GetTpUserExtEnable ... entering");
            try
            {
                // Only the first instance is read. No instance, or a null property, gives false;
                // otherwise Convert.ToBoolean converts the stored value.
                var value = Wmi.Query(Constants.Wmi.Cclucs.Name, server).FirstOrDefault()?.GetPropertyValue(Constants.Wmi.Cclucs.PropTpUserExtEnable);
                return value != null && Convert.ToBoolean(value);
            }
            finally
            {
                logger.Trace("GetTpUserExtEnable ... leaving");
            }
        }

        public void SetTpUserExtEnable(string server, bool enable)
        {
            logger.Trace("SetTpUserExtEnable ... entering");
            try
            {
                // OfType keeps only ManagementObject instances, because only those can be written
                // back with Put. A query yielding none throws NoInstance.
                var cclucs = Wmi.Query(Constants.Wmi.Cclucs.Name, server).OfType<ManagementObject>().FirstOrDefault();
                if (cclucs == null)
                {
                    throw new WMIException(WMIException.ErrorCodes.NoInstance, new List<string> { Constants.Wmi.Cclucs.Name });
                }

                cclucs.SetPropertyValue(Constants.Wmi.Cclucs.PropTpUserExtEnable, enable);
                // Put writes the changed property back through WMI. Without it, SetPropertyValue
                // changes only the local copy.
                cclucs.Put();
            }
            finally
            {
                logger.Trace("SetTpUserExtEnable ... leaving");
            }
        }

        public Task SyncCclucsAsync()
        {
            // The WMI call runs on the thread pool, so its exceptions surface through the returned
            // task and not at the call site.
            return Task.Run(() =>
            {
                logger.Trace("SyncCclucsAsync ... entering");
                try
                {
                    // The using disposes the output parameters. Only their presence matters here:
                    // null means the return code was missing or non-zero.
                    using (var result = Wmi.Invoke(Constants.Wmi.Cclucs.Name, Constants.Wmi.Cclucs.MethodSync, null))
                    {
                        if (result == null)
                        {
                            throw new WMIException(WMIException.ErrorCodes.MethodFailed, new List<string> { Constants.Wmi.Cclucs.MethodSync });
                        }
                    }

                    // This is reached only after a successful Sync, so the cached GetLLics answers
                    // are dropped and read again on next use.
                    ResetCache();
                }
                finally
                {
                    logger.Trace("SyncCclucsAsync ... leaving");
                }
            });
        }

        public void ResetCache()
        {
            logger.Trace("ResetCache ... entering");
            // This clears only the GetLLics answers; the host-cache and setting reads are not
            // cached in this class.
            cache.Clear();
            logger.Trace("ResetCache ... leaving");
        }
    }
}
