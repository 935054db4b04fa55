/*
 * Checks the data manager's cloud-facing calls through fresh managers built on the shared
 * CloudStore. Results are checked both in the cloud and in process-wide statics such as
 * LocalCacheAccess and NoahGlobalObjects.Settings. Any test that changes those statics puts them
 * back for the tests that follow. The subjects are authentication, global client settings, tenant
 * lookups, patient group membership and startup of the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.Public.Model;
using Noah.Cloud.Common.Public.Model;
using NoahServerLib;
using NoahServerProxy;
using NoahSystemCS_SharedLib;
using Xunit;
using CloudStore = Noah.Cloud.App.ApiClient.Cloud;
using CmApiException = Noah.Cloud.App.ApiClient.Api.ApiException;

namespace NoahDatabaseCoreCloud.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public async Task InvalidatingOrLoggingOffReleasesTheLocalAuthentication()
        {
            using var manager = TestCloud.NewManager();
            // Both exit paths run in turn, and the flags are reset before each so neither relies
            // on the other's effect.
            foreach (var leave in new Func<Task>[] { manager.InvalidateAuthenticationAsync, manager.LogOffOnThisDeviceAsync })
            {
                (LocalCacheAccess.AuthenticationReleased, NoahGlobalObjects.Settings.Current.IsCloudAccount) = (false, true);
                await leave();
                Assert.True(LocalCacheAccess.AuthenticationReleased);
                Assert.False(NoahGlobalObjects.Settings.Current.IsCloudAccount);
            }
            // IsCloudAccount is process-wide, so it is restored to true for later tests.
            NoahGlobalObjects.Settings.Current.IsCloudAccount = true;
        }

        [Fact]
        public async Task GlobalClientSettingsAreSetReadAndRemovedInTheCloud()
        {
            using var manager = TestCloud.NewManager();
            var key = "Setting " + Guid.NewGuid();
            await manager.SetGlobalClientSettingsAsync(key, 5);
            Assert.Equal(5, await manager.GetGlobalClientSettingsAsync(key));
            // Setting a value stores it only in the cloud, not in the local dictionary.
            Assert.False(LocalCacheAccess.GlobalClientSettings.ContainsKey(key));

            // The value comes before the key; the local copy is seeded so the test can see that a
            // removal clears it too.
            LocalCacheAccess.GlobalClientsettingsSet(5, key);
            await manager.RemoveGlobalClientSettingsAsync(key);
            Assert.Null(await manager.GetGlobalClientSettingsAsync(key));
            Assert.False(LocalCacheAccess.GlobalClientSettings.ContainsKey(key));

            LocalCacheAccess.GlobalClientsettingsSet(6, key);
            // The key is already gone from the cloud, so removing it again fails with 404, and the
            // local value survives the failed removal.
            Assert.Equal(404, (await Assert.ThrowsAsync<CmApiException>(() => manager.RemoveGlobalClientSettingsAsync(key))).ErrorCode);
            Assert.Equal(6, LocalCacheAccess.GlobalClientSettings[key]);
        }

        [Fact]
        public async Task GlobalClientSettingTheCloudRefusesIsKeptLocallyOnlyAsInt()
        {
            using var manager = TestCloud.NewManager();
            // The cloud accepts nothing under an empty key, and the manager swallows the refusal:
            // a string is then dropped, while an int is kept locally, and reading still gives
            // null.
            await manager.SetGlobalClientSettingsAsync("", "text");
            Assert.False(LocalCacheAccess.GlobalClientSettings.ContainsKey(""));
            await manager.SetGlobalClientSettingsAsync("", 7);
            Assert.Equal(7, LocalCacheAccess.GlobalClientSettings[""]);
            Assert.Null(await manager.GetGlobalClientSettingsAsync(""));
        }

        [Fact]
        public async Task VersionBlobLimitsAndPortalsAreTheCloudsOwn()
        {
            using var manager = TestCloud.NewManager();
            var (version, limits) = (await manager.ApiClient.GetCloudVersionInfoAsync(), await manager.ApiClient.NoahBlobSizeLimitsGetAsync());

            var info = await manager.GetCloudVersionInfoAsync();
            // Only Major, Minor, Patch and BuildMetaData are compared; PreRelease and
            // EnvironmentName are not.
            Assert.Equal((version.Major, version.Minor, version.Patch, version.BuildMetaData), (info.Major, info.Minor, info.Patch, info.BuildMetaData));
            var sizes = await manager.GetMaxBlobSizesAsync();
            Assert.Equal((limits.MaxActionDataSize, limits.MaxPreviewDataSize, limits.MaxSetupDataSize), (sizes.MaxActionDataSize, sizes.MaxPreviewDataSize, sizes.MaxSetupDataSize));
            // The store must hold a portal named Clinic portal with an https address.
            Assert.Contains(await manager.GetPortalInfosAsync(), p => p.Name == "Clinic portal" && p.Url.StartsWith("https://"));
        }

        [Fact]
        public async Task TenantMetadataAndManufacturersAreFoundByGuidElseNull()
        {
            using var manager = TestCloud.NewManager();
            // Metadata carries an EntityGuid, hence the double .Guid when it is looked up below.
            var meta = await manager.ApiClient.MetadataPostCreateAsync(new CreateMetadataRequest { Context = "Tests", Name = "Meta " + Guid.NewGuid(), MetadataValue = "on" }, null);
            var maker = await manager.ApiClient.ManufacturersGetByCodeAsync(2);

            Assert.Equal("on", (await manager.GetTenantMetadataAsync(meta.Guid.Guid)).MetadataValue);
            Assert.Null(await manager.GetTenantMetadataAsync(Guid.NewGuid()));
            var found = await manager.GetManufacturerAsync(maker.Guid);
            // The returned Code matches the manufacturer code it was fetched by.
            Assert.Equal((2, maker.Name), (found.Code, found.Name));
            Assert.Null(await manager.GetManufacturerAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task PatientGroupsAndTheGroupsOfAUserAreReadAsNoah4()
        {
            using var manager = TestCloud.NewManager();
            // Single throws unless the store has exactly one group named Main clinic.
            var main = (await manager.GetPatientGroupsAsync()).Single(g => g.Name == "Main clinic");
            var user = await manager.ApiClient.UserAccountPostCreateAsync(new CreateUserAccountRequest { Initials = "GRP", LastName = Guid.NewGuid().ToString() }, null);

            Assert.Empty(await manager.GetPatientGroupUserMembershipsAsync(user.Guid));
            // The membership is added straight to the store, bypassing the manager.
            CloudStore.PatientGroupUsers.Add(new UserAccountPatientGroup { UserAccountGuid = user.Guid, PatientGroupGuid = main.Guid });
            var member = Assert.Single(await manager.GetPatientGroupUserMembershipsAsync(user.Guid));
            Assert.Equal((user.Guid, main.Guid), (member.User, member.PatientGroup));
        }

        [Fact]
        public async Task PatientsJoinAndLeavePatientGroups()
        {
            using var manager = TestCloud.NewManager();
            // The store must hold at least two patient groups.
            var groups = (await manager.GetPatientGroupsAsync()).Select(g => g.Guid).Take(2).ToArray();
            var one = (await TestCloud.NewSessionAsync(manager)).PatientGuid;
            var two = (await TestCloud.NewSessionAsync(manager)).PatientGuid;
            Assert.Empty(await manager.GetPatientGroupPatientMembershipsAsync(one));

            // One membership is put alone and two in bulk, so patient one ends in both groups and
            // patient two in the first.
            await manager.PutPatientGroupPatientMemberAsync(new Noah4PatientPatientGroup { Patient = one, PatientGroup = groups[0] });
            await manager.PutAllPatientGroupPatientMemberAsync(new Noah4PatientPatientGroups
            {
                new Noah4PatientPatientGroup { Patient = one, PatientGroup = groups[1] },
                new Noah4PatientPatientGroup { Patient = two, PatientGroup = groups[0] }
            });
            var joined = await manager.GetPatientGroupPatientMembershipsAsync(one);
            // Memberships are compared without regard to order.
            Assert.Equal(groups.OrderBy(g => g), joined.Select(j => j.PatientGroup).OrderBy(g => g));
            Assert.All(joined, j => Assert.Equal(one, j.Patient));
            Assert.Equal(groups[0], Assert.Single(await manager.GetPatientGroupPatientMembershipsAsync(two)).PatientGroup);

            await manager.DeletePatientGroupPatientMemberAsync(new Noah4PatientPatientGroup { Patient = one, PatientGroup = groups[0] });
            Assert.Equal(groups[1], Assert.Single(await manager.GetPatientGroupPatientMembershipsAsync(one)).PatientGroup);
        }

        [Fact]
        public async Task StartUpdatesAnOutdatedSubscriptionOfThisMachine()
        {
            using var first = TestCloud.NewManager();
            // The callback URL of the first manager's subscription identifies this machine's
            // subscription.
            var url = (await first.ApiClient.EventSubscriptionsGetPagedAsync(0, int.MaxValue)).Data.Single(s => s.Guid.Guid == first.EventSubscriptionGuid).CallbackUrl;
            // This makes the subscription outdated: a different display name and only one included
            // event type.
            await first.ApiClient.EventSubscriptionsPutUpdateAsync(first.EventSubscriptionGuid, new UpdateEventSubscriptionRequest
            {
                DisplayName = "old",
                IncludedEventTypes = new List<NamedEntity> { new NamedEntity { Name = "PATIENT" } },
                ExcludedEventTypes = new List<NamedEntity> { new NamedEntity { Name = "USER" } }
            }, null);

            using var second = TestCloud.NewManager();
            // The second manager reuses that subscription, restores its included types to every
            // key of SubscriptionsApi.EventTypes and its name to the machine name, and keeps the
            // excluded types as they were.
            var own = Assert.Single((await second.ApiClient.EventSubscriptionsGetPagedAsync(0, int.MaxValue)).Data, s => s.CallbackUrl == url);
            Assert.Equal(first.EventSubscriptionGuid, second.EventSubscriptionGuid);
            Assert.Equal(SubscriptionsApi.EventTypes.Keys.OrderBy(k => k), own.IncludedEventTypes.Select(t => t.Name).OrderBy(n => n));
            Assert.Equal(("USER", Environment.MachineName), (Assert.Single(own.ExcludedEventTypes).Name, own.DisplayName));
        }

        [Fact]
        public void StartRefusesAnEventTypeItCannotHandle()
        {
            using var first = TestCloud.NewManager();
            // EventTypes is a shared static dictionary, so it is changed only under its lock.
            lock (SubscriptionsApi.EventTypes)
                SubscriptionsApi.EventTypes["SURVEY"] = "A survey was answered";
            try
            {
                // Building a manager must fail with an ArgumentException naming the event type it
                // cannot handle.
                Assert.Contains("SURVEY", Assert.Throws<ArgumentException>(() => TestCloud.NewManager()).Message);
            }
            finally
            {
                // The extra type is always removed so later managers can start.
                lock (SubscriptionsApi.EventTypes)
                    SubscriptionsApi.EventTypes.Remove("SURVEY");
            }
        }
    }
}
