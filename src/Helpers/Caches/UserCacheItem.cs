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
        public CompleteUserAccount UserAccount;
        public DateTime ExpiresAt;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserCacheItem()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserCacheItem(CompleteUserAccount userAccount, bool expired)
        {
            UserAccount = userAccount;
            ExpiresAt = expired ? DateTime.MinValue : DateTime.MaxValue;
        }

        /// <summary>
        /// The Guid of the cached account.
        /// </summary>
        public Guid Guid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return UserAccount.Guid; }
        }

        public bool Expired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ExpiresAt <= DateTime.Now; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Expire()
        {
            ExpiresAt = DateTime.Now;
        }
    }
}
