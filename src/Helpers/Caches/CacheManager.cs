/*
 * Holds one instance of each lookup cache the program uses and hands them out through read-only
 * properties, so every caller of the same CacheManager shares one set of caches. The constructor
 * builds a MemoryCache named after the class before the other caches, because the deleted-patient
 * and event-origin caches are given that instance. Clear empties all nine caches in turn.
 * Disposing releases only the MemoryCache; the other caches are not disposed.
 */
using System;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Tools.Public.Model;
using NoahDatabaseCoreCloud.Helpers;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    internal class CacheManager : System.IDisposable
    {
        /// <summary>
        /// The only disposable resource this class holds. DeletedPatients and EventOriginCache keep
        /// a reference to it, so after Dispose they still point at the disposed instance.
        /// </summary>
        private System.Runtime.Caching.MemoryCache cache;
        private readonly ManufacturerCodes _manufacturerCodes;
        private readonly PatientLegacyIds _patientLegacyIds;
        private readonly SessionLegacyIds _sessionLegacyIds;
        private readonly ActionLegacyIds _actionLegacyIds;
        private readonly PatientCategoryLegacyIds _patientCategoryLegacyIds;
        private readonly Users _users;
        private readonly PatientCache _patients;
        private readonly DeletedPatients _deletedPatients;
        private readonly EventOriginCache _eventOriginCache;
        /// <summary>
        /// Makes a second Dispose call return at once, so the MemoryCache is disposed at most once.
        /// </summary>
        private bool disposed = false;

        public CacheManager()
        {
            cache = new System.Runtime.Caching.MemoryCache(nameof(CacheManager));
            _manufacturerCodes = new ManufacturerCodes();
            _patientLegacyIds = new PatientLegacyIds();
            _sessionLegacyIds = new SessionLegacyIds();
            _actionLegacyIds = new ActionLegacyIds();
            _patientCategoryLegacyIds = new PatientCategoryLegacyIds();
            _users = new Users();
            _patients = new PatientCache();
            // Deleted patients and event origins share the one MemoryCache.
            _deletedPatients = new DeletedPatients(cache);
            _eventOriginCache = new EventOriginCache(cache);
        }

        /// <summary>
        /// Empties the caches in place rather than replacing them, so references handed out earlier
        /// through the properties stay valid and see the empty state.
        /// </summary>
        internal void Clear()
        {
            _manufacturerCodes.Clear();
            _patientLegacyIds.Clear();
            _sessionLegacyIds.Clear();
            _actionLegacyIds.Clear();
            _patientCategoryLegacyIds.Clear();
            _users.Clear();
            _patients.Clear();
            _deletedPatients.Clear();
            _eventOriginCache.Clear();
        }

        internal ManufacturerCodes ManufacturerCodes { get { return _manufacturerCodes; } }
        internal PatientLegacyIds PatientLegacyIds { get { return _patientLegacyIds; } }
        internal SessionLegacyIds SessionLegacyIds { get { return _sessionLegacyIds; } }
        internal ActionLegacyIds ActionLegacyIds { get { return _actionLegacyIds; } }
        internal PatientCategoryLegacyIds PatientCategoryLegacyIds { get { return _patientCategoryLegacyIds; } }
        internal Users Users { get { return _users; } }
        internal PatientCache Patient { get { return _patients; } }
        internal DeletedPatients DeletedPatients { get { return _deletedPatients; } }
        internal EventOriginCache EventOriginCache { get { return _eventOriginCache; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a call with disposing set to true releases the MemoryCache. Either way the flag is
        /// set, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
                cache.Dispose();
            disposed = true;
        }
    }
}
