/*
 * Keeps action headers in memory, keyed by the action's ID as an int, which lookups match against
 * a legacy action id. Each entry carries its own expiry, five minutes after the fetch. A lookup by
 * action or session id answers from the dictionary while the entries are fresh. Otherwise it asks
 * the API client for the owning patient, pages through all of that patient's actions, replaces
 * every cached entry of that patient and reads the dictionary again. Every dictionary access holds
 * one lock, but the API calls run outside it and block the calling thread until the async call
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using NoahDatabaseCoreCloud.Helpers;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    internal class PatientCache
    {
        private Dictionary<int, PatientCacheItem> _actions;
        private object _lock;
        /// <summary>
        /// Page size for the paged action fetch. 100 means the offsets sent are 0, 100, 200 and so
        /// on.
        /// </summary>
        private int defaultFetchPerCall;

        /// <summary>
        /// How long a fetched action header stays valid.
        /// </summary>
        private static readonly TimeSpan lifetime = TimeSpan.FromMinutes(5);

        internal PatientCache()
        {
            _actions = new Dictionary<int, PatientCacheItem>();
            _lock = new object();
            defaultFetchPerCall = 100;
        }

        internal void Clear()
        {
            lock (_lock)
                _actions.Clear();
        }

        /// <summary>
        /// The action headers of a legacy session; when none is cached or one has expired, all
        /// actions of the session's patient are fetched again.
        /// </summary>
        internal Noah.Cloud.App.Public.Model.Action[] GetActionMetadataBySessionLegacyId(int legacySessionId, ApiClientWrapper client)
        {
            lock (_lock)
            {
                var items = _actions.Values.Where(i => i.Action.SessionId == legacySessionId).ToList();
                // One expired entry in the session is enough to refetch the whole patient. A
                // session with no cached actions also refetches, so a session that truly has none
                // causes a fetch on every call.
                if (items.Count > 0 && items.All(i => i.ExpiresAt > DateTime.Now))
                    return items.Select(i => i.Action).ToArray();
            }

            // Runs outside the lock. Two threads missing at once may both fetch the same patient;
            // the later write replaces the earlier one.
            PopulateCacheByLegacySessionId(legacySessionId, client);

            // Returns an empty array, not null, when the session still has no actions after the
            // refetch.
            lock (_lock)
                return _actions.Values.Where(i => i.Action.SessionId == legacySessionId).Select(i => i.Action).ToArray();
        }

        /// <summary>
        /// The action header of a legacy action id, fetched with all actions of its patient when
        /// it is not cached or has expired; null when the cloud does not know it.
        /// </summary>
        internal Noah.Cloud.App.Public.Model.Action GetActionMetadataByLegacyId(int legacyActionId, ApiClientWrapper client)
        {
            lock (_lock)
            {
                if (_actions.TryGetValue(legacyActionId, out var item) && item.ExpiresAt > DateTime.Now)
                    return item.Action;
            }

            PopulateCacheByLegacyActionId(legacyActionId, client);

            lock (_lock)
                return _actions.TryGetValue(legacyActionId, out var item) ? item.Action : null;
        }

        internal void ClearSessionForSessionId(int legacySessionId)
        {
            lock (_lock)
            {
                foreach (var key in _actions.Where(kv => kv.Value.Action.SessionId == legacySessionId).Select(kv => kv.Key).ToList())
                    _actions.Remove(key);
            }
        }

        /// <summary>
        /// Setting MinValue makes the next lookup see the entry as expired and refetch, without
        /// dropping it from the dictionary in the meantime.
        /// </summary>
        internal void SetActionExpired(int legacyActionId)
        {
            lock (_lock)
            {
                if (_actions.TryGetValue(legacyActionId, out var item))
                    item.ExpiresAt = DateTime.MinValue;
            }
        }

        internal void RemoveActionByLegacyId(int legacyActionId)
        {
            lock (_lock)
                _actions.Remove(legacyActionId);
        }

        /// <summary>
        /// When the cloud returns null for the id, nothing is fetched and the cache is left
        /// unchanged.
        /// </summary>
        private void PopulateCacheByLegacyActionId(int legacyActionId, ApiClientWrapper client)
        {
            var action = Task.Run(() => client.GetActionLegacyAsync(legacyActionId)).GetAwaiter().GetResult();
            if (action != null)
                PopulateCacheByLegacyPatientId(action.PatientId, client);
        }

        private void PopulateCacheByLegacySessionId(int legacySessionId, ApiClientWrapper client)
        {
            var session = Task.Run(() => client.PatientSessionsGetByLegacySessionIdOnlyAsync(legacySessionId)).GetAwaiter().GetResult();
            PopulateCacheByLegacyPatientId(session.PatientId, client);
        }

        /// <summary>
        /// Replaces the cached actions of a legacy patient with those the cloud has now.
        /// </summary>
        private void PopulateCacheByLegacyPatientId(int legacyPatientId, ApiClientWrapper client)
        {
            var actions = FetchAllCloudActionsByPatientLegacyId(legacyPatientId, client);
            // Taken once after the whole fetch, so every action of the patient expires at the same
            // moment.
            var expiresAt = DateTime.Now.Add(lifetime);
            lock (_lock)
            {
                // Drops the patient's old entries first, so actions that no longer exist in the
                // cloud disappear instead of lingering until their expiry.
                foreach (var key in _actions.Where(kv => kv.Value.Action.PatientId == legacyPatientId).Select(kv => kv.Key).ToList())
                    _actions.Remove(key);
                foreach (var action in actions)
                    _actions[(int)action.ID.Value] = new PatientCacheItem { Action = action, ExpiresAt = expiresAt };
            }
        }

        /// <summary>
        /// All actions of a legacy patient, fetched page by page.
        /// </summary>
        private List<Noah.Cloud.App.Public.Model.Action> FetchAllCloudActionsByPatientLegacyId(int legacyPatientId, ApiClientWrapper client)
        {
            var actions = new List<Noah.Cloud.App.Public.Model.Action>();
            // Example: with 250 actions and TotalPages 3, pages 0, 1 and 2 are requested at
            // offsets 0, 100 and 200. After page 2, 2 + 1 >= 3 ends the loop. A TotalPages of 0 or
            // 1 stops after the first call.
            for (int page = 0; ; page++)
            {
                // The lambda captures page, but the result is awaited before page is incremented,
                // so each request sees the current page number.
                var result = Task.Run(() => client.ActionsForLegacyPatientAndDataTypesGetPagedAsync(legacyPatientId, page * defaultFetchPerCall, defaultFetchPerCall, new int[0])).GetAwaiter().GetResult();
                actions.AddRange(result.Data);
                if (page + 1 >= result.TotalPages)
                    return actions;
            }
        }
    }
}
