/*
 * Caches a Guid for each EventOriginsCacheKey in a MemoryCache, keyed by the key's
 * Convert.ToString form, and each entry expires a configured number of seconds after it is added.
 * The expiry length is read lazily from the app setting named by CacheTimeouts.EVENT_ORIGINS_KEY,
 * and setting a new length empties the cache.
 */
using NoahDatabaseCoreCloud.Helpers;
using System;
using System.Configuration;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    internal class EventOriginCache
    {
        private readonly MemoryCache cache;
        private int cacheSeconds = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EventOriginCache(MemoryCache cache)
        {
            this.cache = cache;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Clear()
        {
            foreach (var c in cache)
            {
                Clear(c);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void InsertOrUpdate(EventOriginsCacheKey context, Guid name)
        {
            // An existing entry under the same string key is kept as it is, along with its
            // original expiry.
            cache.AddOrGetExisting(
                Convert.ToString(context),
                name,
                DateTime.Now.AddSeconds(CacheSeconds));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal object Get(EventOriginsCacheKey context, Guid name)
        {
            return cache.Get(Convert.ToString(context));
        }

        internal int CacheSeconds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Zero counts as not yet loaded, so the setting is read on first use and again
                // whenever the stored value is zero.
                if (cacheSeconds == 0)
                {
                    cacheSeconds = Convert.ToInt32(ConfigurationManager.AppSettings[CacheTimeouts.EVENT_ORIGINS_KEY]);
                }
                return cacheSeconds;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Stored entries keep the expiry they were added with, so all of them are removed
                // and every entry cached from now on uses the new length.
                cacheSeconds = value;

                foreach (var c in cache)
                {
                    Clear(c);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Clear(System.Collections.Generic.KeyValuePair<string, object> c)
        {
            cache.Remove(c.Key);
        }

    }
}
