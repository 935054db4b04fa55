/*
 * Checks that the transport cache keeps what it once read from the cloud. Each test fills the
 * shared CloudStore, makes a first lookup, then deletes the entities from the cloud and expects
 * the same answers. Those later answers can only come from memory. Dropping an entry sends the
 * next lookup back to the cloud, where it fails. The user cache test adds the expiry and reload
 * rules, and the last test covers the short-lived caches, whose lifetimes come from the settings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Tools.Public.Model;
using NoahDatabaseCoreCloud.Helpers.Caches;
using Xunit;
using ApiException = Noah.Cloud.App.ApiClient.ApiException;
using CloudStore = Noah.Cloud.App.ApiClient.Cloud;

namespace NoahDatabaseCoreCloud.Tests
{
    /// <summary>
    /// Every test builds its own manager with TestCloud.NewManager and disposes it through using
    /// var, so no cached ids carry over from one test to the next.
    /// </summary>
    public class CacheTests
    {
        [Fact]
        public async Task PatientSessionAndActionIdsAreAskedOnceThenAnsweredFromTheCache()
        {
            using var manager = TestCloud.NewManager();
            var (api, cache) = (manager.ApiClient, manager.TransportCache);
            var session = await TestCloud.NewSessionAsync(manager);
            var (pid, sid) = (session.PatientId, session.ID.Value);
            // Two actions are made so one can be looked up first by legacy id and the other first
            // by guid, filling each direction of the action map from the cloud once.
            var byId = await TestCloud.NewActionAsync(manager, session, 3);
            var byGuid = await TestCloud.NewActionAsync(manager, session, 3);

            // These first lookups are the only ones that can reach the cloud; everything asserted
            // after the delete below must come from the cache.
            Assert.Equal(pid, await cache.PatientLegacyIds.GetLegacyIdByGuidAsync(session.PatientGuid, api));
            Assert.Equal(session.Guid, await cache.SessionLegacyIds.GetGuidByLegacyIdAsync(sid, api));
            Assert.Equal(byId.Guid, await cache.ActionLegacyIds.GetGuidByLegacyIdAsync((int)byId.ID.Value, api));
            Assert.Equal((int)byGuid.ID.Value, await cache.ActionLegacyIds.GetLegacyIdByGuidAsync(byGuid.Guid, api));

            // As the final asserts show, after this delete the cloud no longer answers for the
            // patient or its session.
            await api.PatientsDeleteByIdAsync(session.PatientGuid, null);

            // This asks the reverse of the first patient lookup, so it passes only if that lookup
            // cached the pair in both directions; the action asserts below reverse their first
            // lookups the same way.
            Assert.Equal(session.PatientGuid, await cache.PatientLegacyIds.GetGuidByLegacyIdAsync(pid, api));
            Assert.Equal(session.Guid, await cache.SessionLegacyIds.GetGuidByLegacyIdAsync(sid, api));
            Assert.Equal((int)byId.ID.Value, await cache.ActionLegacyIds.GetLegacyIdByGuidAsync(byId.Guid, api));
            Assert.Equal(byGuid.Guid, await cache.ActionLegacyIds.GetGuidByLegacyIdAsync((int)byGuid.ID.Value, api));

            // Removing by legacy id also drops the guid direction, as the following guid-based
            // patient lookup now reaches the cloud and throws; the byId action stays cached.
            cache.PatientLegacyIds.RemoveValuesByLegacyId(pid);
            cache.SessionLegacyIds.RemoveValuesByLegacyId(sid);
            cache.ActionLegacyIds.RemoveValuesByLegacyId((int)byGuid.ID.Value);
            await Assert.ThrowsAsync<ApiException>(() => cache.PatientLegacyIds.GetLegacyIdByGuidAsync(session.PatientGuid, api));
            await Assert.ThrowsAsync<ApiException>(() => cache.SessionLegacyIds.GetGuidByLegacyIdAsync(sid, api));
            // The action lookup is allowed to fail with any exception type, not only ApiException.
            await Assert.ThrowsAnyAsync<Exception>(() => cache.ActionLegacyIds.GetLegacyIdByGuidAsync(byGuid.Guid, api));
        }

        [Fact]
        public async Task CategoryAndManufacturerIdsAreAskedOnceThenAnsweredFromTheCache()
        {
            using var manager = TestCloud.NewManager();
            var (api, cache) = (manager.ApiClient, manager.TransportCache);
            // A fresh guid in each name keeps the categories distinct from those of other tests.
            var byId = await api.PatientCategoriesPostCreateAsync(new CreatePatientCategoryRequest { Name = "Cat " + Guid.NewGuid() }, null);
            var byGuid = await api.PatientCategoriesPostCreateAsync(new CreatePatientCategoryRequest { Name = "Cat " + Guid.NewGuid() }, null);
            var makers = new[] { new Manufacturer { Guid = Guid.NewGuid(), ManufacturerNumber = 7101 }, new Manufacturer { Guid = Guid.NewGuid(), ManufacturerNumber = 7102 } };
            // Manufacturers go straight into the shared store list, not through the API.
            foreach (var m in makers)
                CloudStore.Manufacturers.Add(m);

            Assert.Equal(byId.Guid, await cache.PatientCategoryLegacyIds.GetGuidByLegacyIdAsync(byId.FieldTech_ID.Value, api));
            Assert.Equal(byGuid.FieldTech_ID, await cache.PatientCategoryLegacyIds.GetLegacyIdByGuidAsync(byGuid.Guid, api));
            Assert.Equal(makers[0].Guid, await cache.ManufacturerCodes.GetGuidByCodeAsync(7101, api));
            Assert.Equal(7102, await cache.ManufacturerCodes.GetCodeByGuidAsync(makers[1].Guid, api));

            await api.PatientCategoriesDeleteByIdAsync(byId.Guid, null);
            await api.PatientCategoriesDeleteByIdAsync(byGuid.Guid, null);
            // The makers are taken back out of the store so later lookups can only be answered by
            // the cache.
            CloudStore.Manufacturers.Remove(m => makers.Contains(m));

            Assert.Equal(byId.FieldTech_ID, await cache.PatientCategoryLegacyIds.GetLegacyIdByGuidAsync(byId.Guid, api));
            Assert.Equal(byGuid.Guid, await cache.PatientCategoryLegacyIds.GetGuidByLegacyIdAsync(byGuid.FieldTech_ID.Value, api));
            Assert.Equal(7101, await cache.ManufacturerCodes.GetCodeByGuidAsync(makers[0].Guid, api));
            Assert.Equal(makers[1].Guid, await cache.ManufacturerCodes.GetGuidByCodeAsync(7102, api));

            cache.PatientCategoryLegacyIds.RemoveValuesByLegacyId(byId.FieldTech_ID.Value);
            // With the entry gone, the guid direction asks the cloud and gets an ApiException for
            // the deleted category.
            await Assert.ThrowsAsync<ApiException>(() => cache.PatientCategoryLegacyIds.GetLegacyIdByGuidAsync(byId.Guid, api));
            // xUnit's ThrowsAsync wants the exact type, so the legacy-id direction must raise a
            // plain Exception whose message names the missing patient category, not an
            // ApiException.
            var unknown = await Assert.ThrowsAsync<Exception>(() => cache.PatientCategoryLegacyIds.GetGuidByLegacyIdAsync(byId.FieldTech_ID.Value, api));
            Assert.Contains("No patient category", unknown.Message);
        }

        [Fact]
        public async Task UsersAreReadOverAllPagesAndAnsweredFromTheCacheUntilReloaded()
        {
            using var manager = TestCloud.NewManager();
            var (api, users, mapper) = (manager.ApiClient, manager.TransportCache.Users, manager.Mapper);
            var tag = Guid.NewGuid().ToString("N");
            CompleteUserAccount last = null;
            // 101 users share one tag; per the test name, finding the last of them must read every
            // page.
            for (int i = 0; i < 101; i++)
                last = await api.UserAccountPostCreateAsync(new CreateUserAccountRequest { Initials = tag + i, LastName = tag }, null);

            Assert.Equal(last.Guid, (await users.GetSrcUserByLegacyIdAsync(last.LegacyId, mapper, api)).Guid);

            // The user is deleted in the cloud and marked expired, yet the three lookups below
            // still return it, so SetExpired alone does not drop the entry.
            CloudStore.UserAccounts.Remove(u => u.Guid == last.Guid);
            users.SetExpired(last.Guid);
            Assert.Equal(last.Guid, (await users.GetSrcUserByGuidAsync(last.Guid, mapper, api)).Guid);
            Assert.Equal(last.Guid, (await users.GetSrcUserByInitialsAsync(tag + 100, mapper, api)).Guid);
            Assert.Equal(last.Guid, (await users.GetSrcUserByLegacyIdAsync(last.LegacyId, mapper, api)).Guid);

            var added = await api.UserAccountPostCreateAsync(new CreateUserAccountRequest { Initials = tag, LastName = tag }, null);
            // The duplicated guid comes back once, in request order; added was not yet cached, and
            // after this call the deleted user is no longer found, so the cache was reloaded.
            var both = await users.GetSrcUsersByGuidsAsync(new[] { last.Guid, added.Guid, added.Guid }, mapper, api);
            Assert.Equal(new[] { last.Guid, added.Guid }, both.Select(u => u.Guid));

            Assert.Null(await users.GetSrcUserByGuidAsync(last.Guid, mapper, api));
            // An unknown user gives null, not an exception.
            Assert.Null(await users.GetSrcUserByInitialsAsync(tag + "-none", mapper, api));
        }

        [Fact]
        public void ShortLivedCachesKeepTheFirstEntryForTheLifetimeFromTheSettings()
        {
            using var manager = TestCloud.NewManager();
            var (deleted, origins) = (manager.TransportCache.DeletedPatients, manager.TransportCache.EventOriginCache);
            var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
            // The default lifetimes read from the settings are 300 seconds for deleted patients
            // and 60 for event origins.
            Assert.Equal((300, 60), (deleted.CacheSeconds, origins.CacheSeconds));

            deleted.InsertOrUpdate(41, first);
            // A second insert under the same key keeps the first value, while a different key is
            // stored on its own.
            deleted.InsertOrUpdate(41, second);
            origins.InsertOrUpdate(EventOriginsCacheKey.PatientCreated, first);
            origins.InsertOrUpdate(EventOriginsCacheKey.PatientCreated, second);
            origins.InsertOrUpdate(EventOriginsCacheKey.PatientCreatedSkip, second);
            Assert.Equal(first, deleted.Get(41));
            Assert.Equal(first, origins.Get(EventOriginsCacheKey.PatientCreated, Guid.Empty));
            Assert.Equal(second, origins.Get(EventOriginsCacheKey.PatientCreatedSkip, Guid.Empty));

            // Lowering the lifetime drops the entry at once, though it was stored just before; the
            // origins cache does the same even right after an insert.
            deleted.CacheSeconds = 1;
            Assert.Null(deleted.Get(41));
            origins.InsertOrUpdate(EventOriginsCacheKey.PatientCreated, second);
            origins.CacheSeconds = 1;
            Assert.Null(origins.Get(EventOriginsCacheKey.PatientCreated, Guid.Empty));

            // After the drop an insert under the old key is kept again, then lost once the
            // 1-second lifetime passes during the 1.1-second sleep.
            deleted.InsertOrUpdate(41, second);
            origins.InsertOrUpdate(EventOriginsCacheKey.PatientCreated, second);
            Assert.Equal(second, origins.Get(EventOriginsCacheKey.PatientCreated, Guid.Empty));
            Thread.Sleep(1100);
            Assert.Null(deleted.Get(41));
            Assert.Null(origins.Get(EventOriginsCacheKey.PatientCreated, Guid.Empty));
        }
    }
}
