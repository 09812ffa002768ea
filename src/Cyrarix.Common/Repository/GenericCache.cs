using System;
using System.Linq;
using System.Runtime.Caching;
using Cyrarix.Common.Repository.Interfaces;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Repository
{
    /// <summary>
    /// An in-memory cache whose entries expire a fixed time after they were set.
    /// </summary>
    internal class GenericCache : IGenericCache
    {
        private readonly MemoryCache cache;
        private readonly TimeSpan expiry;

        public GenericCache(string name, TimeSpan expiry)
        {
            cache = new MemoryCache(name);
            this.expiry = expiry;
        }

        public event EventHandler<CacheEntryRemoveArgs> CacheEntryRemoved;

        /// <summary>
        /// Setting null removes the entry.
        /// </summary>
        public void Set<TEntity>(string key, TEntity value)
        {
            if (value == null)
            {
                cache.Remove(key);
                return;
            }

            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTimeOffset.Now.Add(expiry),
                RemovedCallback = arguments => CacheEntryRemoved?.Invoke(this, new CacheEntryRemoveArgs(arguments))
            };
            cache.Set(key, value, policy);
        }

        /// <summary>
        /// The default value when the key is missing, expired or of another type.
        /// </summary>
        public TEntity Get<TEntity>(string key)
        {
            return cache.Get(key) is TEntity value ? value : default;
        }

        public void Remove(string key)
        {
            cache.Remove(key);
        }

        public void Clear()
        {
            foreach (var key in cache.Select(entry => entry.Key).ToList())
            {
                cache.Remove(key);
            }
        }

        public void Dispose()
        {
            cache.Dispose();
        }
    }
}
