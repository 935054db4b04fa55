/*
 * Keeps patient Guids in a MemoryCache keyed by the string form of the patient id, and each entry
 * expires a configured number of seconds after it is added. The expiry length is read lazily from
 * the DeletedPatientsCacheSeconds app setting, and setting a new length empties the cache.
 */
using System;
using System.Configuration;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    internal class DeletedPatients
    {
        private readonly MemoryCache cache;
        private int cacheSeconds = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeletedPatients(MemoryCache cache)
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
        internal void InsertOrUpdate(int patientId, Guid patientGuid)
        {
            // AddOrGetExisting leaves an existing entry for the key untouched, so a repeat call
            // for the same id keeps the first Guid and its original expiry.
            cache.AddOrGetExisting(
                Convert.ToString(patientId),
                patientGuid,
                DateTime.Now.AddSeconds(CacheSeconds));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal object Get(int patientId)
        {
            return cache.Get(Convert.ToString(patientId));
        }

        internal int CacheSeconds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Zero means the value is not yet loaded, so the setting is read on first use and
                // is read again whenever the stored value is zero.
                if (cacheSeconds == 0)
                {
                    cacheSeconds = Convert.ToInt32(ConfigurationManager.AppSettings["DeletedPatientsCacheSeconds"]);
                }
                return cacheSeconds;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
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
