/*
 * An internal, disposable cache keyed by string that stores values of any type and raises
 * CacheEntryRemoved.
 */
using System;
using Cyrarix.Common.Services.Models;

namespace Cyrarix.Common.Repository.Interfaces
{
    interface IGenericCache : IDisposable
    {
        event EventHandler<CacheEntryRemoveArgs> CacheEntryRemoved;

        void Set<TEntity>(string key, TEntity value);

        TEntity Get<TEntity>(string key);

        void Remove(string key);

        void Clear();
    }
}
