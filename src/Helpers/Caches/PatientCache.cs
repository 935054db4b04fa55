using System;
using System.Collections.Generic;
using Noah.Cloud.App.Public.Model;
using NoahDatabaseCoreCloud.Helpers;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    /// <summary>
    /// Caches cloud action metadata as PatientCacheItem entries keyed by int. Each entry carries
    /// its own expiry time.
    /// </summary>
    internal class PatientCache
    {
        /// <summary>
        /// Dictionary is not safe for concurrent changes. Any access from more than one thread must
        /// hold _lock.
        /// </summary>
        private Dictionary<int, PatientCacheItem> _actions;
        private object _lock;
        private int defaultFetchPerCall;

        internal void Clear()
        {
        }

        internal Noah.Cloud.App.Public.Model.Action[] GetActionMetadataBySessionLegacyId(int legacySessionId, ApiClientWrapper client)
        {
            return null;
        }

        internal Noah.Cloud.App.Public.Model.Action GetActionMetadataByLegacyId(int legacyActionId, ApiClientWrapper client)
        {
            return null;
        }

        internal void ClearSessionForSessionId(int legacySessionId)
        {
        }

        internal void SetActionExpired(int legacyActionId)
        {
        }

        internal void RemoveActionByLegacyId(int legacyActionId)
        {
        }

        private void PopulateCacheByLegacyActionId(int legacyActionId, ApiClientWrapper client)
        {
        }

        private void PopulateCacheByLegacySessionId(int legacySessionId, ApiClientWrapper client)
        {
        }

        private void PopulateCacheByLegacyPatientId(int legacyPatientId, ApiClientWrapper client)
        {
        }

        private List<Noah.Cloud.App.Public.Model.Action> FetchAllCloudActionsByPatientLegacyId(int legacyPatientId, ApiClientWrapper client)
        {
            return null;
        }
    }
}
