/*
 * Caches a two-way mapping between patient category Guids and the integer legacy ids held in their
 * FieldTech_ID, using two concurrent dictionaries kept in step. A miss from id to Guid loads the
 * category list through the client and searches it. A miss from Guid to id fetches the single
 * category. Both record the pair in each direction. SetValues seeds pairs, RemoveValuesByLegacyId
 * drops one pair, and Clear drops all pairs.
 */
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    /// <summary>
    /// Keeps track of the mapping of known patient category guids to their legacy database ids, used in 
    /// patient category data.
    /// 
    /// Also keeps track of the objects themselves, to avoid duplicate requests.
    /// </summary>
    internal class PatientCategoryLegacyIds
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
                // Requests the paged list with 0 and int.MaxValue as arguments and filters the
                // returned Data in memory. A category with FieldTech_ID 7 is found by asking for
                // legacy id 7, and a null FieldTech_ID never matches.
                var cc = from pc in (await client.PatientCategoriesGetPagedAsync(0, int.MaxValue)).Data
                         where pc.FieldTech_ID == legacyId
                         select pc;
                var c = cc.FirstOrDefault();
                if(c == null)
                {
                    // When nothing matches, nothing is cached and the caller gets a plain
                    // Exception that names the id.
                    throw new Exception(string.Format("No patient category with legacy id {0} found!", legacyId));
                }
                ids.TryAdd(c.Guid, legacyId);
                guids.TryAdd(legacyId, c.Guid);
                return c.Guid;
            }
            return guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<int> GetLegacyIdByGuidAsync(Guid guid, ApiClientWrapper client)
        {
            int legacyId;
            if (!ids.TryGetValue(guid, out legacyId))
            {
                var c = await client.PatientCategoriesGetByIdAsync(guid);
                // The result is a pair whose second item is the category. FieldTech_ID.Value
                // throws when the category has no legacy id, before anything is cached.
                guids.TryAdd(c.Item2.FieldTech_ID.Value, guid);
                ids.TryAdd(guid, c.Item2.FieldTech_ID.Value);
                return c.Item2.FieldTech_ID.Value;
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
            guids.TryRemove(legacyId, out var g);
            ids.TryRemove(g, out var l);
        }
    }
}
