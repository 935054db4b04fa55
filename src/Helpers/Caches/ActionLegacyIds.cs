/*
 * Caches a two-way mapping between action Guids and integer legacy ids in two concurrent
 * dictionaries that are kept in step. Each lookup checks its own dictionary first. On a miss, it
 * fetches the action through the given client and records the pair in both directions, so a later
 * lookup either way needs no request. SetValues seeds pairs directly, RemoveValuesByLegacyId drops
 * one pair, and Clear drops all pairs.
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
    /// Keeps track of the mapping of known Action guids to their legacy database ids.
    /// 
    /// Also keeps track of the objects themselves, to avoid duplicate requests.
    /// </summary>
    internal class ActionLegacyIds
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
                // On a miss for, say, legacy id 42, the action is fetched once and both entries
                // are stored under the id from the response. Concurrent misses may each call the
                // API, and TryAdd keeps whichever pair lands first.
                var a = await client.ActionGetByLegacyActionIdAsync(legacyId, null);
                ids.TryAdd(a.Guid, (int)a.ID.Value);
                guids.TryAdd((int)a.ID.Value, a.Guid);
                return a.Guid;
            }
            return guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<int> GetLegacyIdByGuidAsync(Guid guid, ApiClientWrapper client)
        {
            int legacyId;
            if(!ids.TryGetValue(guid, out legacyId))
            {
                var a = await client.GetActionAsync(guid);
                guids.TryAdd((int)a.ID.Value, guid);
                ids.TryAdd(guid, (int)a.ID.Value);
                return (int)a.ID.Value;
            }
            return legacyId;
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
            // The Guid from this removal is needed to find the reverse entry, so this removal must
            // come first.
            guids.TryRemove(legacyId, out var g);
            ids.TryRemove(g, out var l);
        }
    }
}
