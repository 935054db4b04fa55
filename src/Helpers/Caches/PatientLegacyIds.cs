using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    /// <summary>
    /// Keeps track of the mapping of known patient guids to their legacy database ids, used in 
    /// session, action, config, and other objects.
    /// 
    /// Also keeps track of the objects themselves, to avoid duplicate requests.
    /// </summary>
    internal class PatientLegacyIds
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
                // Fetches the patient by its legacy id through the wrapper; only the Guid and
                // RepAnonID are used.
                var p = await client.PatientsGetByLegacyIdAsync(legacyId, null);
                // The cached id comes from the response, not from the argument, so both maps use
                // the id the service reports.
                ids.TryAdd(p.Item2.Guid, p.Item2.RepAnonID.Value);
                guids.TryAdd(p.Item2.RepAnonID.Value, p.Item2.Guid);
                return p.Item2.Guid;
            }
            return guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<int> GetLegacyIdByGuidAsync(Guid guid, ApiClientWrapper client)
        {
            int legacyId;
            if(!ids.TryGetValue(guid, out legacyId))
            {
                var p = await client.PatientsGetByIdAsync(guid, null);
                // RepAnonID is nullable; a patient without one throws here and no mapping is
                // stored.
                guids.TryAdd(p.Item2.RepAnonID.Value, guid);
                ids.TryAdd(guid, p.Item2.RepAnonID.Value);
                return p.Item2.RepAnonID.Value;
            }
            return legacyId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetValues(Guid guid, int legacyId)
        {
            // TryAdd keeps any earlier mapping, so calling this again with a different pairing
            // changes nothing.
            guids.TryAdd(legacyId, guid);
            ids.TryAdd(guid, legacyId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveValuesByLegacyId(int legacyId)
        {
            // Removes the Guid found for the id; when none is found, Guid.Empty is removed from
            // the reverse map.
            guids.TryRemove(legacyId, out var g);
            ids.TryRemove(g, out var l);
        }
    }
}
