using AutoMapper;
using Noah.Cloud.App.Tools.Public.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers.Caches
{

    // User caching specific to NoahDatabaseCore.

    internal class Users
    {

        // Users by guid.
        readonly Dictionary<Guid, UserCacheItem> srcCacheUsers = new Dictionary<Guid, UserCacheItem>();

        // Object used to synchronize access to the source user cache (as we only have a simple dictionary).
        object srcCacheUsersLock = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Clear()
        {
            // The lock keeps a clear from interleaving with a refill in GetFreshSrcUsersAsync.
            lock (srcCacheUsersLock)
            {
                srcCacheUsers.Clear();
            }
        }

        /// <summary>
        /// Get user account by legacy ID. Look in suitable source for user with given legacy ID.
        /// </summary>
        /// <param name="legacyId">Required user account legacy ID.</param>
        /// <returns>The user account.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<CompleteUserAccount> GetSrcUserByLegacyIdAsync(int legacyId, IMapper mapper, ApiClientWrapper client)
        {

            lock (srcCacheUsersLock)
            {
                // The dictionary is searched linearly under the lock. A KeyValuePair is a struct,
                // so this pattern always matches, and the null check on the account is what
                // decides a hit. When several users share one legacy ID, whichever entry the
                // dictionary enumerates first is returned.
                if (srcCacheUsers.FirstOrDefault(kv => kv.Value?.UserAccount?.LegacyId == legacyId) is KeyValuePair<Guid, UserCacheItem> guidItemForLegacyId
                    && guidItemForLegacyId.Value?.UserAccount != null)
                {
                    // Match found
                    return guidItemForLegacyId.Value.UserAccount;
                }
            }

            // Fresh cache for this and all other users
            CompleteUserAccount[] freshUsers = await GetFreshSrcUsersAsync(mapper, client);
            // On a miss the whole user list is reloaded and the cache is replaced. The method
            // returns null only when the fresh list also lacks the ID.
            if (freshUsers.FirstOrDefault(ua => ua.LegacyId == legacyId) is CompleteUserAccount freshUserForLegacyId)
            {
                // Match found
                return freshUserForLegacyId;
            }

            return null;
        }


        /// <summary>
        /// Get user account by GUID. First look in cache, if user is found return it, else poll Cloud.
        /// </summary>
        /// <param name="guid">Required user's GUID.</param>
        /// <returns>Return user account with given GUID or null if user account cannot be found in cloud either.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<CompleteUserAccount> GetSrcUserByGuidAsync(Guid guid, IMapper mapper, ApiClientWrapper client)
        {

            // Try in cache
            lock (srcCacheUsersLock)
            {
                // FirstOrDefault over the pairs matches the same single key that TryGetValue would
                // find, and expired entries are still returned.
                if (srcCacheUsers.FirstOrDefault(kv => kv.Key == guid) is KeyValuePair<Guid, UserCacheItem> itemForGuid
                    && itemForGuid.Value?.UserAccount != null)
                {
                    // Match found
                    return itemForGuid.Value.UserAccount;
                }
            }

            // As the request was not found in our user list try to get a fresh object from the cloud.
            System.Diagnostics.Debug.WriteLine($"WARN:USER-CACHE:SRC:MISS:FRESH:LOADED={srcCacheUsers.Count:N0}:GUID={guid}");
            // The public GetSrcUsersAsync overload is used here and does the same full reload as
            // the private GetFreshSrcUsersAsync.
            CompleteUserAccount[] freshUserAccounts = await GetSrcUsersAsync(mapper, client);
            if (freshUserAccounts.FirstOrDefault(ua => ua.Guid == guid) is CompleteUserAccount freshUserForGuid)
            {
                // Match found
                return freshUserForGuid;
            }

            // Fresh request also yielded nothing, nothing we can do then...
            return null;

        }


        /// <summary>
        /// Load user accounts mapped to the given GUIDs. Utilize cached items if available, otherwise fetch from cloud.
        /// </summary>
        /// <param name="guids">Required user account GUIDs.</param>
        /// <returns>User accounts corresponding to given GUIDs; accounts found neither in cache nor in cloud are left out.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<CompleteUserAccount[]> GetSrcUsersByGuidsAsync(Guid[] guids, IMapper mapper, ApiClientWrapper client)
        {

            // Map extracted guids to cached source users.
            IEnumerable<Guid> distinctGuids = guids.Distinct();
            List<CompleteUserAccount> cachedUserAccounts = new List<CompleteUserAccount>();
            lock (srcCacheUsersLock)
            {
                // Contains is evaluated against the deferred Distinct query once per cache entry,
                // so every check enumerates the guids array again.
                foreach (var item in srcCacheUsers.Where(kv => distinctGuids.Contains(kv.Key)))
                {
                    if (item.Value?.UserAccount is CompleteUserAccount cachedAccount)
                    {
                        cachedUserAccounts.Add(cachedAccount);
                    }
                }
            }

            // If there are GUIDs not yet mapped to user accounts, fetch from cloud. And update users in our local store.
            if (cachedUserAccounts.Count < distinctGuids.Count())
            {
                CompleteUserAccount[] freshUsers = await GetFreshSrcUsersAsync(mapper, client);
                foreach (CompleteUserAccount userAccount in freshUsers.Where(ua => distinctGuids.Contains(ua.Guid)))
                {
                    // Accounts already taken from the cache are kept, and only GUIDs that are
                    // still unmatched are added from the fresh list, so each GUID appears at most
                    // once in the result.
                    if (!cachedUserAccounts.Exists(ua => ua.Guid == userAccount.Guid))
                    {
                        cachedUserAccounts.Add(userAccount);
                    }
                }
            }

            // Combination of items from cache and fetched fresh from cloud.
            return cachedUserAccounts.ToArray();

        }

        /// <summary>
        /// Get user account by initials string, may return another user's information if duplicates are present.
        /// </summary>
        /// <param name="initials">Initials of the user account which we want to find.</param>
        /// <returns>Return first user account which has the given initials.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<CompleteUserAccount> GetSrcUserByInitialsAsync(string initials, IMapper mapper, ApiClientWrapper client)
        {

            lock (srcCacheUsersLock)
            {
                // Initials are compared with ordinal, case-sensitive string equality. A null
                // argument matches a cached account whose Initials is null.
                if (srcCacheUsers.FirstOrDefault(kv => kv.Value?.UserAccount?.Initials == initials) is KeyValuePair<Guid, UserCacheItem> guidItemForInitials
                    && guidItemForInitials.Value?.UserAccount != null)
                {
                    // Match found
                    return guidItemForInitials.Value.UserAccount;
                }
            }

            // Fresh cache for this and all other users
            CompleteUserAccount[] freshUsers = await GetFreshSrcUsersAsync(mapper, client);
            if (freshUsers.FirstOrDefault(ua => ua.Initials == initials) is CompleteUserAccount freshUserForInitials)
            {
                // Match found
                return freshUserForInitials;
            }

            return null;
        }

        /// <summary>
        /// Load list of user accounts fresh from cloud and refresh the cache with them.
        /// </summary>
        /// <returns>A collection of User Accounts.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<CompleteUserAccount[]> GetSrcUsersAsync(IMapper mapper, ApiClientWrapper client)
        {

            return await GetFreshSrcUsersAsync(mapper, client);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CompleteUserAccount[]> GetFreshSrcUsersAsync(IMapper mapper, ApiClientWrapper client)
        {

            // Load Users
            CompleteUserAccount[] userAccounts = await GetSrcUsersAsync(client);

            // Push the loaded users into the cache and mark as not expired.
            lock (srcCacheUsersLock)
            {
                // The cache is cleared before refilling, so users missing from the fresh list drop
                // out and every stored item starts out not expired. Because this runs under the
                // lock, readers never see a half-filled cache.
                srcCacheUsers.Clear();
                for (int i = 0; i < userAccounts.Length; ++i)
                {
                    var updatedItem = new UserCacheItem(userAccounts[i], false);
                    // The indexer is used instead of Add, so a GUID that appears twice in the
                    // cloud list keeps the last item and does not throw.
                    srcCacheUsers[updatedItem.Guid] = updatedItem;
                }
            }

            // Build resulting collection ordered by legacy id
            return userAccounts.OrderBy(u => u.LegacyId).ToArray();

        }

        /// <summary>
        /// Fetch the list of user accounts from cloud, page by page.
        /// </summary>
        /// <param name="toolsClient"></param>
        /// <returns>List of user accounts from cloud.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<CompleteUserAccount[]> GetSrcUsersAsync(ApiClientWrapper toolsClient)
        {

            // Query all users from service
            List<CompleteUserAccount> receivedAccounts = new List<CompleteUserAccount>();
            int receivePage = 0;
            while (true)
            {

                // Pages are 1-based: the pre-increment asks for page 1 first. A page size of 100
                // is assumed by the short-page check below, so both numbers must change together.
                var serviceResponse = await toolsClient.GetUsersAsync(++receivePage, 100);
                // A null response or null Data counts as an empty page, so nothing is added for
                // that page.
                var serviceResponseList = serviceResponse?.Data?.ToList() ?? new List<CompleteUserAccount>();
                receivedAccounts.AddRange(serviceResponseList);

                // If no more pages after the last one, break
                if (!(receivePage < serviceResponse.TotalPages))
                {
                    break;
                }

                // Also terminate if there wasn't a full page of data. Shouldn't ever happen...
                if (serviceResponseList.Count < 100)
                {
                    break;
                }

            }

            return receivedAccounts.ToArray();

        }


        /// <summary>
        /// Expire a user account. Any missing GUIDs are ignored.
        /// </summary>
        /// <param name="guid">GUID of the user account to expire.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetExpired(Guid guid)
        {
            lock (srcCacheUsersLock)
            {
                if (srcCacheUsers.TryGetValue(guid, out var cacheItem))
                {
                    // Marking an item expired leaves it in the cache, and lookups here still
                    // return it. The flag is set only when it is not set already, and an unknown
                    // GUID is ignored.
                    if (!cacheItem.Expired) cacheItem.Expire();
                }
            }

        }

    }

}
