/*
 * Plain settings record for one tenant: its ID, the UTC time of its last fetch request, and its
 * list of apps. AppSettings holds a list of these records.
 */
using Noah.Cloud.App.Public.Model;
using NoahDataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Model
{
    class AppSetting
    {
        /// <summary>
        /// Guid.Empty until it is set; nothing here checks that a real tenant ID was assigned.
        /// </summary>
        private Guid tenantID;

        public Guid TenantID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return tenantID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.tenantID = value;
            }
        }

        /// <summary>
        /// Nullable, so null stands for "no time set". The setter does not check that the value is
        /// UTC.
        /// </summary>
        private DateTime? lastFetchRequestUtc;

        public DateTime? LastFetchRequestUtc
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return lastFetchRequestUtc;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.lastFetchRequestUtc = value;
            }
        }

        /// <summary>
        /// Null until assigned, because no default list is created, so readers must allow for null.
        /// </summary>
        private List<NoahESApp> apps;

        public List<NoahESApp> Apps
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return apps;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.apps = value;
            }
        }
    }
}
