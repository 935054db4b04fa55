/*
 * Caches a two-way mapping between manufacturer Guids and integer manufacturer codes in two
 * concurrent dictionaries that are kept in step. A lookup in either direction that misses fetches
 * the manufacturer through the given client and records the pair both ways, so the reverse lookup
 * then needs no request. SetValues seeds pairs directly and traces each one, and only Clear
 * removes entries.
 */
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    /// <summary>
    /// Tracks the mapping of known manufacturer Guids to their legacy database ids, used in 
    /// session data.
    /// 
    /// Also keeps track of the objects themselves, to avoid duplicate requests.
    /// </summary>
    internal class ManufacturerCodes
    {
        private readonly ConcurrentDictionary<int, Guid> guids = new ConcurrentDictionary<int, Guid>();
        private readonly ConcurrentDictionary<Guid, int> codes = new ConcurrentDictionary<Guid, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Clear()
        {
            guids.Clear();
            codes.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<Guid> GetGuidByCodeAsync(int code, ApiClientWrapper client)
        {
            Guid guid;
            if (!guids.TryGetValue(code, out guid))
            {
                // The code passed in becomes the key here, while the reverse lookup below keys by
                // the ManufacturerNumber that the API returns.
                var m = await client.ManufacturersGetByCodeAsync(code);
                codes.TryAdd(m.Guid, code);
                guids.TryAdd(code, m.Guid);
                return m.Guid;
            }
            return guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<int> GetCodeByGuidAsync(Guid guid, ApiClientWrapper client)
        {
            int code;
            if (!codes.TryGetValue(guid, out code))
            {
                // Lookup by Guid goes through the wrapper's own by-id call.
                var mf = await client.ManufacturersGetByIdAsync(guid);
                // Concurrent misses for the same Guid may each call the API, and TryAdd keeps the
                // first pair stored while ignoring later ones.
                guids.TryAdd(mf.ManufacturerNumber, guid);
                codes.TryAdd(guid, mf.ManufacturerNumber);
                return mf.ManufacturerNumber;
            }
            return code;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetValues(Guid guid, int code)
        {
            Trace.WriteLine(string.Format("------ setting Guid {0} for legacy Id {1} ------", guid, code), "Manufacturer");
            guids.TryAdd(code, guid);
            codes.TryAdd(guid, code);
        }
    }
}
