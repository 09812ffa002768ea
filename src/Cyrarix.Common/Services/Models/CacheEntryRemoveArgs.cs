/*
 * Wraps the removal arguments of System.Runtime.Caching in an EventArgs, so that a removal can be
 * raised as a .NET event; the arguments are read-only once set.
 */
using System;
using System.Runtime.Caching;

namespace Cyrarix.Common.Services.Models
{
    /// <summary>
    /// Raised when an entry leaves the GenericCache.
    /// </summary>
    public class CacheEntryRemoveArgs : EventArgs
    {
        public CacheEntryRemoveArgs(CacheEntryRemovedArguments cacheEntryRemovedArguments)
        {
            CacheEntryRemovedArguments = cacheEntryRemovedArguments;
        }

        public CacheEntryRemovedArguments CacheEntryRemovedArguments { get; }
    }
}
