/*
 * Caches a two-way mapping between session Guids and integer legacy ids in two concurrent
 * dictionaries that are kept in step. Only the id-to-Guid direction can fetch on a miss. The
 * Guid-to-id dictionary is filled alongside it and by SetValues, and is otherwise only touched by
 * RemoveValuesByLegacyId and Clear.
 */
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    /// <summary>
    /// Keeps track of the mapping of known Session guids to their legacy database ids.
    /// 
    /// Also keeps track of the objects themselves, to avoid duplicate requests.
    /// </summary>
    internal class SessionLegacyIds
    {
        private readonly ConcurrentDictionary<int, Guid> guids = new ConcurrentDictionary<int, Guid>();
        private readonly ConcurrentDictionary<Guid, int> ids = new ConcurrentDictionary<Guid, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Clear()
        {
            guids.Clear();
            ids.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<Guid> GetGuidByLegacyIdAsync(int legacyId, ApiClientWrapper client)
        {
            Guid guid;
            if (!guids.TryGetValue(legacyId, out guid))
            {
                // The pair is stored under the ID from the response. Concurrent misses may each
                // call the API, and TryAdd keeps the first pair.
                var s = await client.PatientSessionsGetByLegacySessionIdOnlyAsync(legacyId);
                ids.TryAdd(s.Guid, s.ID.Value);
                guids.TryAdd(s.ID.Value, s.Guid);
                return s.Guid;
            }
            return guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetValues(Guid guid, int legacyId)
        {
            guids.TryAdd(legacyId, guid);
            ids.TryAdd(guid, legacyId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveValuesByLegacyId(int legacyId)
        {
            // The Guid returned by the first removal is what locates the reverse entry, so this
            // order is required.
            guids.TryRemove(legacyId, out var g);
            ids.TryRemove(g, out var l);
        }
    }
}
