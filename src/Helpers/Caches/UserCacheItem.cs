using Noah.Cloud.App.Tools.Public.Model;
using System;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{
    /// <summary>
    /// Used to cache recently authenticated users, to avoid to authentication (which is an expensive operation).
    /// </summary>
    internal class UserCacheItem
    {
        /// <summary>
        /// Account data returned by the last successful sign-in, reused until ExpiresAt instead of
        /// signing in again.
        /// </summary>
        public CompleteUserAccount SrcUser;
        public DateTime ExpiresAt;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserCacheItem()
        {
        }
    }
}
