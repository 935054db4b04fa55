/*
 * Tests the action-related API client calls against the test cloud. Some tests use the raw
 * generated endpoints: legacy-id and Guid reads, paged queries, previews, unbound actions,
 * imports, subscriptions, events, activity logs, connected apps and global settings. Others use
 * the manager-style wrappers such as GetActionAsync and UpdateActionLegacyAsync. Each test makes
 * its own CloudDataManager and uses its ApiClient, with TestCloud creating any session and action
 * it needs. Random ids from UnknownId stand for missing records and also serve as module numbers
 * no other action uses. The wrappers give null for missing records and throw NoahHttpException for
 * other failures, while raw calls throw ApiException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.Public.Model;
using NoahDataObjects;
using Xunit;

namespace NoahDatabaseCoreCloud.Tests
{
    public class WrapperActionTests
    {
        /// <summary>A legacy id far beyond the ones the cloud hands out.</summary>
        private static int UnknownId() => Random.Shared.Next(100_000_000, 1_000_000_000);

        /// <summary>
        /// The module number fills both Module_Id and Module_Group, so module-group queries see the
        /// same value as module queries.
        /// </summary>
        private static CreateActionLegacyRequest NewActionRequest(Session s, int dataType, int module = 1)
            => new CreateActionLegacyRequest { PatientId = s.PatientId, SessionId = s.ID.Value, Data_Type = dataType, Module_Id = module, Module_Group = module };

        [Fact]
        public async Task ActionIsReadUpdatedAndDeletedByItsIds()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var action = await TestCloud.NewActionAsync(manager, await TestCloud.NewSessionAsync(manager), 3);
            int id = (int)action.ID.Value;

            // Reading by Guid with no field groups returns the action. With the Data field group
            // passed, the returned Data is null, whereas the read by legacy id carries Data.
            Assert.Equal(id, (await api.ActionGetByIdOnlyAsync(action.Guid, null)).ID);
            Assert.Null((await api.ActionGetByIdOnlyAsync(action.Guid, new[] { ActionFieldGroup.Data })).Data);
            Assert.NotNull((await api.ActionGetByLegacyActionIdAsync(id, null)).Data);
            // The legacy update changes the description in place, as the next read by legacy id
            // shows.
            await api.ActionPutUpdateLegacyAsync(id, new UpdateActionLegacyRequest { Data_Type = 4, Module_Id = 1, Description = "changed" }, null, null);
            Assert.Equal("changed", (await api.ActionGetByLegacyActionIdAsync(id, null)).Description);

            // After deletion the legacy-id read still answers, with an empty Guid, while the Guid
            // read fails with a 404 ApiException.
            await api.ActionDeleteByLegacyIdAsync(id, null);
            Assert.Equal(Guid.Empty, (await api.ActionGetByLegacyActionIdAsync(id, null)).Guid);
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => api.ActionGetByIdOnlyAsync(action.Guid, null))).StatusCode);
        }

        [Fact]
        public async Task ActionPagesSelectByPatientDataTypeSessionAndModule()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var session = await TestCloud.NewSessionAsync(manager);
            // A second session of the same patient lets session queries be told apart from patient
            // queries.
            var other = await api.PatientSessionsLegacyPostCreateAsync(session.PatientId, new CreateSessionLegacyRequest { SessionDate = DateTime.Today }, null);
            // No other action uses this module number, so the module query can only return this
            // test's action.
            int module = UnknownId();
            var audiogram = await api.ActionsPostCreateLegacyAsync(NewActionRequest(session, 1, module), null);
            var fitting = await api.ActionsPostCreateLegacyAsync(NewActionRequest(other, 4), null);

            // Filtering the patient's actions by data type 1 finds only the audiogram.
            Assert.Equal(audiogram.Guid, Assert.Single((await api.ActionsForLegacyPatientAndDataTypesGetPagedAsync(session.PatientId, 0, 9, new[] { 1 })).Data).Guid);
            // An empty type list applies no filter, so skip 1, take 1 returns the fitting, the
            // second of two actions, with a total count of 2.
            var second = await api.ActionsForLegacyPatientAndDataTypesGetPagedAsync(session.PatientId, 1, 1, new int[0]);
            Assert.Equal((fitting.Guid, 2), (Assert.Single(second.Data).Guid, second.TotalCount));
            Assert.Equal(fitting.Guid, Assert.Single((await api.ActionsForSessionByLegacySessionIdGetPagedAsync(other.ID.Value, 0, 9)).Data).Guid);
            Assert.Equal(audiogram.Guid, Assert.Single((await api.ActionsForModuleGetPagedAsync(module, 0, 9)).Data).Guid);
            // The module shows up among the distinct module groups because the request also set
            // the group to it.
            Assert.Contains(module, await api.ActionGetDisctinctModuleGroupsAsync());
        }

        [Fact]
        public async Task PreviewIsCreatedReadUpdatedPagedAndDeleted()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var action = await TestCloud.NewActionAsync(manager, await TestCloud.NewSessionAsync(manager), 1);
            int id = (int)action.ID.Value;

            // The preview is created by action Guid, updated by legacy id and read both ways. The
            // update keeps the preview's Guid and changes only its data.
            var created = await api.ActionPreviewPostCreateAsync(action.Guid, new CreatePreviewRequest { Data_Type = 1, Data = "first" }, null);
            Assert.Equal("first", (await api.ActionPreviewGetByIdAsync(action.Guid)).Data);
            await api.ActionPreviewPutUpdateLegacyAsync(id, new UpdatePreviewLegacyRequest { Data_Type = 1, Data = "second" }, null);
            var read = await api.ActionPreviewGetByLegacyIdAsync(id);
            Assert.Equal((created.Guid, "second"), (read.Guid, read.Data));
            // The info for this action's id reports that a preview exists.
            Assert.True(Assert.Single((await api.ActionPreviewInfosGetPagedAsync(new[] { id }, 0, 9)).Data).HasPreview);

            // An empty id list would reach the cloud as no filter: the empty page shows nothing was sent.
            var empty = await api.ActionPreviewInfosGetPagedAsync(new int[0], 0, 9);
            // Skip and take are still echoed in the page, so only the data is empty.
            Assert.Equal((0, 0, 9), (empty.Data.Count, empty.Page.Skip, empty.Page.Take));
            // A null id list, unlike an empty one, returns a non-empty page.
            Assert.NotEmpty((await api.ActionPreviewInfosGetPagedAsync(null, 0, 9)).Data);

            // Deleting the preview keeps the action in the infos but with HasPreview false.
            await api.ActionPreviewDeleteByLegacyIdAsync(id, null);
            Assert.False(Assert.Single((await api.ActionPreviewInfosGetPagedAsync(new[] { id }, 0, 9)).Data).HasPreview);
        }

        /// <summary>
        /// The same content is written to the local action files of a stored action without a
        /// preview and of an unknown id. The cases expect the NOAH_AUD header to give 99, the
        /// Insensi section with DataFmt=3 to give 0, and unrecognized content or no file at all to
        /// give 101.
        /// </summary>
        [Theory]
        [InlineData("___[NOAH_AUD]___\r\n250=10", 99)]
        [InlineData("[Insensi]\r\nDataFmt=3", 0)]
        [InlineData("250=10", 101)]
        [InlineData(null, 101)]
        public async Task UnknownActionAndMissingPreviewFallBackToTheLocalActionFile(string content, int dataType)
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var withoutPreview = await TestCloud.NewActionAsync(manager, await TestCloud.NewSessionAsync(manager), 1);
            int stored = (int)withoutPreview.ID.Value, unknown = UnknownId();
            // File names come from NoahCommon.GetActionFileName for each id. Their directory is
            // created first, since writing a file into a missing directory fails.
            var files = new[] { stored, unknown }.Select(NoahCommonCS.NoahCommon.GetActionFileName).ToList();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(files[0])));
            // Old files are deleted before writing so the null case really has no file. The
            // finally deletes them again so no other test falls back to this content.
            files.ForEach(f => { File.Delete(f); if (content != null) File.WriteAllText(f, content); });
            try
            {
                // The unknown id reads as an action through the file fallback, and the stored
                // action without a preview reads a preview from its file.
                Assert.Equal(dataType, (await api.ActionGetByLegacyActionIdAsync(unknown, null)).Data_Type);
                Assert.Equal(dataType, (await api.ActionPreviewGetByLegacyIdAsync(stored)).Data_Type);
            }
            finally
            {
                files.ForEach(File.Delete);
            }
        }

        [Fact]
        public async Task PreviewOfAnUnknownActionIsNotFoundRatherThanFallenBack()
        {
            using var manager = TestCloud.NewManager();
            // Unlike the action read, a preview read for an id the cloud does not know is not
            // served from a file; it fails with 404.
            var error = await Assert.ThrowsAsync<ApiException>(() => manager.ApiClient.ActionPreviewGetByLegacyIdAsync(UnknownId()));
            Assert.Equal(404, error.StatusCode);
        }

        [Fact]
        public async Task ManagerActionIsCreatedReadAndUpdatedWithTheQuotedETag()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            // The created action can be read back both by its Guid and by its legacy id.
            var action = await api.CreateActionLegacyAsync(NewActionRequest(await TestCloud.NewSessionAsync(manager), 5));
            int id = (int)action.ID.Value;
            Assert.Equal(id, (await api.GetActionAsync(action.Guid)).ID);
            Assert.Equal(action.Guid, (await api.GetActionLegacyAsync(id)).Guid);

            // The quoted ETag as the response header gives it.
            var eTag = (await new NoahCloudAppApiClient(null, false, null, null, null, null, null).Responses.ActionsApi.GetByIdAsync(action.Guid)).HttpResponseHeaders.ETag.Tag;
            // The first update with the current ETag succeeds. The second reuses the now stale
            // ETag, so the cloud answers 412 and the wrapper throws NoahHttpException with that
            // status.
            Assert.Equal("again", (await api.UpdateActionLegacyAsync(id, new UpdateActionLegacyRequest { Data_Type = 5, Description = "again" }, eTag)).Description);
            Assert.Equal(412, (await Assert.ThrowsAsync<NoahHttpException>(() => api.UpdateActionLegacyAsync(id, new UpdateActionLegacyRequest(), eTag))).StatusCode);
        }

        [Fact]
        public async Task ManagerCallsAnswerNullWhenNotFoundAndNoahHttpExceptionOtherwise()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var action = await TestCloud.NewActionAsync(manager, await TestCloud.NewSessionAsync(manager), 1);

            // Missing records give null from every wrapper read and from the preview update.
            // Deleting a missing preview completes without throwing.
            Assert.Null(await api.GetActionAsync(Guid.NewGuid()));
            Assert.Null(await api.GetActionLegacyAsync(UnknownId()));
            Assert.Null(await api.GetActionPreviewAsync(Guid.NewGuid()));
            Assert.Null(await api.UpdateActionPreviewLegacyAsync(UnknownId(), new UpdatePreviewLegacyRequest()));
            await api.DeleteActionPreviewLegacyAsync(UnknownId());
            // Reusing an existing legacy action id for a new action is refused with 409, thrown as
            // NoahHttpException rather than returned as null.
            var taken = new CreateActionLegacyRequest { Legacy_Action_Id = (int)action.ID.Value, PatientId = action.PatientId };
            Assert.Equal(409, (await Assert.ThrowsAsync<NoahHttpException>(() => api.CreateActionLegacyAsync(taken))).StatusCode);
        }

        [Fact]
        public async Task ManagerPagesSelectByPatientSessionModuleAndUsedDataType()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var session = await TestCloud.NewSessionAsync(manager);
            int module = UnknownId();
            // Only the first action has data type 6 and the random module, so those filters return
            // it alone, while the session holds both actions.
            var action = await api.CreateActionLegacyAsync(NewActionRequest(session, 6, module));
            await api.CreateActionLegacyAsync(NewActionRequest(session, 2));

            Assert.Equal(action.Guid, Assert.Single((await api.GetActionsForPatientAsync(session.PatientId, dataTypes: new[] { 6 })).Data).Guid);
            Assert.Equal(2, (await api.GetActionsForSessionAsync(session.ID.Value)).TotalCount);
            Assert.Equal(action.Guid, Assert.Single((await api.GetActionsForModuleAsync(module)).Data).Guid);
            Assert.Contains(module, await api.GetDistinctModuleGroupsAsync());
            // Data type 6 appears among the used data types once an action of that type exists.
            Assert.Contains((await api.GetUsedDataTypesAsync()).Data, t => t.Code == 6);
        }

        [Fact]
        public async Task ManagerPreviewIsCreatedReadUpdatedPagedAndDeleted()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var action = await TestCloud.NewActionAsync(manager, await TestCloud.NewSessionAsync(manager), 1);
            int id = (int)action.ID.Value;

            await api.CreateActionPreviewAsync(action.Guid, new CreatePreviewRequest { Data_Type = 1, Data = "first" });
            Assert.Equal("first", (await api.GetActionPreviewAsync(action.Guid)).Data);
            await api.UpdateActionPreviewLegacyAsync(id, new UpdatePreviewLegacyRequest { Data_Type = 1, Data = "second" });
            // GetActionPreviewAsync accepts the legacy id as well as the action Guid.
            Assert.Equal("second", (await api.GetActionPreviewAsync(id)).Data);
            Assert.True(Assert.Single((await api.GetActionPreviewsAsync(0, 9, new[] { id })).Data).HasPreview);

            await api.DeleteActionPreviewLegacyAsync(id);
            // After deletion the preview read gives null rather than throwing.
            Assert.Null(await api.GetActionPreviewAsync(id));
        }

        [Fact]
        public async Task UnboundActionIsCreatedPagedUpdatedAndDeleted()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            int id = UnknownId();

            // The unbound action keeps the legacy id supplied in the request.
            Assert.Equal(id, (await api.UnBoundActionsPostCreateLegacyAsync(new CreateUnBoundActionLegacyRequest { Legacy_UnBoundAction_Id = id, Data_Type = 6 }, null)).ID);
            // Taking int.MaxValue returns every unbound action, so the new one is found however
            // many exist.
            Assert.Contains((await api.UnBoundActionsGetPagedAsync(0, int.MaxValue)).Data, u => u.ID == id);
            await api.UnBoundActionPutUpdateLegacyAsync(id, new UpdateUnBoundActionLegacyRequest { Data_Type = 6, Description = "kept" }, null);
            Assert.Equal("kept", (await api.UnBoundActionGetByLegacyIdOnlyAsync(id)).Description);

            await api.UnBoundActionsDeleteByLegacyIdAsync(id, null);
            // Once deleted, the unbound action's legacy-id read fails with a 404 ApiException.
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => api.UnBoundActionGetByLegacyIdOnlyAsync(id))).StatusCode);
        }

        [Fact]
        public async Task ImportStoresEveryLegacyActionOrFailsWithTheCloudsStatus()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var session = await TestCloud.NewSessionAsync(manager);

            // The import returns the new actions' Guids as strings. They match the session's
            // stored actions regardless of order.
            var ids = await api.ImportActionsAsync(new CreateImportActionsLegacyRequest { Actions = { NewActionRequest(session, 1), NewActionRequest(session, 4) } }, null);
            var stored = (await api.ActionsForSessionByLegacySessionIdGetPagedAsync(session.ID.Value, 0, 9)).Data.Select(a => a.Guid.ToString());
            Assert.Equal(ids.OrderBy(i => i), stored.OrderBy(i => i));

            // An action whose session does not exist makes the import fail with the cloud's 404.
            var orphan = new CreateImportActionsLegacyRequest { Actions = { new CreateActionLegacyRequest { SessionId = UnknownId() } } };
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => api.ImportActionsAsync(orphan, null))).StatusCode);
        }

        [Fact]
        public async Task EventSubscriptionIsCreatedUpdatedAndPaged()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            // A unique callback URL lets the test pick out its own subscription from all those
            // listed.
            var url = "https://hooks.example/" + Guid.NewGuid();

            var created = await api.CreateEventSubscriptionAsync(new CreateEventSubscriptionRequest { DisplayName = "hook", CallbackUrl = url });
            // Updates go by subscription Guid; an unknown Guid gives 404.
            await api.EventSubscriptionsPutUpdateAsync(created.Guid.Guid, new UpdateEventSubscriptionRequest { DisplayName = "renamed" }, null);
            Assert.Equal("renamed", (await api.GetEventSubscriptionsAsync()).Data.Single(s => s.CallbackUrl == url).DisplayName);
            var other = await api.EventSubscriptionsPostCreateAsync(new CreateEventSubscriptionRequest { CallbackUrl = url + "/2" }, null);
            Assert.Contains((await api.EventSubscriptionsGetPagedAsync(0, int.MaxValue)).Data, s => s.Guid.Guid == other.Guid.Guid);
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => api.EventSubscriptionsPutUpdateAsync(Guid.NewGuid(), new UpdateEventSubscriptionRequest(), null))).StatusCode);
        }

        [Fact]
        public async Task ExternalAndClientEventsReachTheCloud()
        {
            using var manager = TestCloud.NewManager();
            // A fresh Guid as the payload makes the external event distinguishable. Both requests
            // are then found as posted in the test cloud's stores.
            var external = new ExternalEventRequest { EventType = "GDPR", Data = Guid.NewGuid().ToString() };
            var client = new ExternalNoahClientEventRequest { InboxId = 2, ActionIds = { 1 }, Data = "<a/>" };

            await manager.ApiClient.ExternalEventPostCreateAsync(external, null);
            await manager.ApiClient.ExternalNoahClientEventPostCreateAsync(client, null);
            Assert.Contains(external, Cloud.ExternalEvents.All());
            Assert.Contains(client, Cloud.ExternalClientEvents.All());
        }

        [Fact]
        public async Task ActivityLogsAreStoredAndNameTheirUsers()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            var user = api.CurrentUserAccount;

            // The signed-in user's legacy id is logged as the user, and that user's Guid then
            // appears among the file-operation users.
            var opened = await api.ActivityLogsPostCreateAsync(new CreateActivityLogRequest { UserId = user.LegacyId, Description = "opened" }, null);
            var saved = await api.CreateActivityLogEntryAsync(new CreateActivityLogRequest { UserId = user.LegacyId, Description = "saved" });
            Assert.Equal(("opened", "saved"), (opened.Description, saved.Description));
            Assert.Contains((await api.GetFileOperationsWithUsersAsync()).Data, u => u.Guid == user.Guid);
        }

        [Fact]
        public async Task ConnectedAppsAndDataAccessAreThoseOfTheSignedInTenant()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;
            // The tenant has one connected app. A cutoff a day after its last access excludes it,
            // through both the raw call and the wrapper.
            var lastSeen = Assert.Single((await api.ConnectedAppsGetAsync(null)).ConnectedApps).LastAccess;
            Assert.Empty((await api.ConnectedAppsGetAsync(lastSeen.AddDays(1))).ConnectedApps);
            Assert.Single((await api.GetConnectedAppsLastAccessAsync(lastSeen)).ConnectedApps);
            Assert.Empty((await api.GetConnectedAppsLastAccessAsync(lastSeen.AddDays(1))).ConnectedApps);

            // Data access belongs to the signed-in user and the test cloud's tenant, and
            // NoahESPatientManagement reports the same user.
            var access = await api.GetCurrentDataAccessAsync();
            Assert.Equal((api.CurrentUserAccount.Guid, Cloud.TenantId), (access.UserAccountGuid, access.TenantId));
            Assert.Equal(access.UserAccountGuid, (await api.NoahESPatientManagement()).UserAccountGuid);
        }

        [Fact]
        public async Task GlobalSettingsVersionAndPortalsAreReadPageByPage()
        {
            using var manager = TestCloud.NewManager();
            var api = manager.ApiClient;

            Assert.True(await api.NoahGlobalSettingsVersionGetAsync() > 0);
            // Blob size limits match those the manager holds, and the latest global files come
            // back for the requested type.
            Assert.Equal(manager.DatabaseBlobSizes.MaxPreviewDataSize, (await api.NoahBlobSizeLimitsGetAsync()).MaxPreviewDataSize);
            Assert.Equal(NoahGlobalFilesType.Modules, (await api.GetLatestNoahGlobalFilesAsync(NoahGlobalFilesType.Modules)).FileType);
            // With 1 and 2 as skip and take, the page holds data types 2 and 3.
            var types = await api.DataTypesGetPagedAsync(1, 2);
            Assert.Equal(new[] { 2, 3 }, types.Data.Select(t => t.Code));
            Assert.Single((await api.ProtocolsGetPagedAsync(1, 1)).Data);
            Assert.Single((await api.ModuleCategoriesGetPagedAsync(1, 1)).Data);
            Assert.Single((await api.ActionCategoriesGetPagedAsync(1, 1)).Data);

            // The version read from the cloud matches the manager's CloudVersionInfo, and every
            // portal URL uses https.
            Assert.Equal(manager.CloudVersionInfo.Minor, (await api.GetCloudVersionInfoAsync()).Minor);
            Assert.All(await api.PortalInfosGetAsync(), p => Assert.StartsWith("https://", p.Url));
        }
    }
}
