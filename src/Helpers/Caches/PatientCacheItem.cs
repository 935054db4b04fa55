/*
 * Pairs a cached action header with the time after which PatientCache refetches it.
 */
using System;
using Noah.Cloud.App.Public.Model;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    internal class PatientCacheItem
    {
        public Noah.Cloud.App.Public.Model.Action Action;
        public DateTime ExpiresAt;
    }
}
