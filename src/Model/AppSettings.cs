/*
 * Container for the per-tenant AppSetting records, together with a version number that starts at
 * 1.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Model
{
    class AppSettings
    {
        /// <summary>
        /// Starts at 1 and changes only through the setter; nothing here checks or raises it.
        /// </summary>
        private int version = 1;

        public int Version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return version;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// Null until assigned. It is exposed as AppSettingsList rather than under the field's own
        /// name.
        /// </summary>
        private List<AppSetting> appSettings;

        public List<AppSetting> AppSettingsList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return appSettings;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.appSettings = value;
            }
        }

    }
}
