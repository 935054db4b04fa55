// Stand-in for the cloud API client manager: the actions, tools and events clients, answering from the in-memory cloud.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.Public.Model;
using Noah.Cloud.Common.Public.Model;
using Action = Noah.Cloud.App.Public.Model.Action;
using ToolsPagedCollectionOfAction = Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction;
using PagedCollectionOfCompleteUserAccount = Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfCompleteUserAccount;

namespace Noah.Cloud.App.ApiClient
{
    public class ApiResult<T>
    {
        public ApiResult(int statusCode, T data) { StatusCode = statusCode; Data = data; }

        public int StatusCode { get; }
        public T Data { get; }
    }

    public class ApiClientManager
    {
        public static ApiClientManager Instance { get; } = new ApiClientManager();

        private readonly NoahActionsApiClient actions = new NoahActionsApiClient();
        private readonly NoahToolsApiClient tools = new NoahToolsApiClient();
        private readonly NoahEventsApiClient events = new NoahEventsApiClient();

        public NoahActionsApiClient NoahActionsApiClientAsync() => actions;
        public NoahToolsApiClient NoahToolsApiClientAsync() => tools;
        public NoahEventsApiClient NoahEventsApiClientAsync() => events;

        internal static ApiResult<T> Ok<T>(T data) => new ApiResult<T>(200, data);
        internal static ApiResult<T> Created<T>(T data) => new ApiResult<T>(201, data);
    }

    /// <summary>The actions calls: the same operations the main client makes on the action tables.</summary>
    public class NoahActionsApiClient
    {
        private readonly NoahCloudAppApiClient app = new NoahCloudAppApiClient(null, false, null, null, null, null, null);

        public async Task<ApiResult<Action>> AddActionLegacyAsync(CreateActionLegacyRequest request, string x_Correlation_ID = null)
            => ApiClientManager.Created(await app.ActionsPostCreateLegacyAsync(request, x_Correlation_ID));

        public async Task<ApiResult<Action>> GetActionAsync(Guid actionId, IEnumerable<ActionFieldGroup> excludeFields = null)
            => ApiClientManager.Ok(CloudRows.Without(Cloud.Actions.Find(a => a.Guid == actionId) ?? throw ApiException.NotFound(nameof(Action), actionId), excludeFields));

        public async Task<ApiResult<Action>> GetActionLegacyAsync(int legacyActionId, IEnumerable<ActionFieldGroup> excludeFields = null)
            => ApiClientManager.Ok(await app.ActionsGetByLegacyActionIdAsync(legacyActionId, excludeFields));

        public async Task<ApiResult<List<int>>> GetDistinctModuleGroupsAsync()
            => ApiClientManager.Ok((await app.ActionGetDisctinctModuleGroupsAsync()).ToList());

        public async Task<ApiResult<PagedCollectionOfAction>> GetActionsForModuleAsync(int moduleId, int skip, int take)
            => ApiClientManager.Ok(await app.ActionsForModuleGetPagedAsync(moduleId, skip, take));

        public async Task<ApiResult<PagedCollectionOfActionPreviewInfo>> GetActionPreviewsAsync(IEnumerable<int> legacyIds, int skip, int take)
            => ApiClientManager.Ok(await app.ActionPreviewInfosGetPagedAsync(legacyIds, skip, take));

        public async Task<ApiResult<ActionPreview>> GetActionPreviewAsync(Guid actionId)
            => ApiClientManager.Ok(await app.ActionPreviewGetByIdAsync(actionId));

        public async Task<ApiResult<ActionPreview>> GetActionPreviewAsync(int legacyActionId)
            => ApiClientManager.Ok(await app.ActionPreviewGetByLegacyIdAsync(legacyActionId));

        public async Task<ApiResult<ActionPreview>> AddActionPreviewAsync(Guid actionId, CreatePreviewRequest request, string x_Correlation_ID = null)
            => ApiClientManager.Created(await app.ActionPreviewPostCreateAsync(actionId, request, x_Correlation_ID));

        public async Task<ApiResult<ActionPreview>> UpdateActionPreviewLegacyAsync(int legacyActionId, UpdatePreviewLegacyRequest request, string x_Correlation_ID = null)
            => ApiClientManager.Ok(await app.ActionPreviewPutUpdateLegacyAsync(legacyActionId, request, x_Correlation_ID));

        /// <summary>Updates an action; the client puts the eTag in quotes itself, so when given it must be the row's current tag without them, else 412.</summary>
        public async Task<ApiResult<Action>> UpdateActionLegacyAsync(int legacyActionId, UpdateActionLegacyRequest request, string eTag, string x_Correlation_ID = null)
        {
            if (eTag != null && "\"" + eTag + "\"" != Cloud.Actions.ETag(CloudRows.ActionByLegacyId(legacyActionId)))
                throw ApiException.PreconditionFailed(nameof(Action), legacyActionId);
            return ApiClientManager.Ok(await app.ActionPutUpdateLegacyAsync(legacyActionId, request, null, x_Correlation_ID));
        }

        public async Task<ApiResult<ActionPreview>> DeleteActionPreviewLegacyAsync(int legacyActionId, string x_Correlation_ID = null)
        {
            await app.ActionPreviewDeleteByLegacyIdAsync(legacyActionId, x_Correlation_ID);
            return new ApiResult<ActionPreview>(204, null);
        }
    }

    /// <summary>The tools calls: paged action reads by legacy id, used data types, activity logs and connected apps.</summary>
    public class NoahToolsApiClient
    {
        private readonly Tools.ApiClient.NoahCloudAppToolsApiClient tools = new Tools.ApiClient.NoahCloudAppToolsApiClient(null, false, null, null, null, null, null);

        public async Task<ApiResult<ToolsPagedCollectionOfAction>> GetActionsForPatientAsync(int legacyPatientId, int skip, int take, IEnumerable<int> dataTypes = null)
            => ApiClientManager.Ok(await tools.ActionsForLegacyPatientAndDataTypesGetPagedAsync(legacyPatientId, skip, take, dataTypes));

        public async Task<ApiResult<ToolsPagedCollectionOfAction>> GetActionsForSessionAsync(int legacySessionId, int skip, int take)
            => ApiClientManager.Ok(await tools.ActionsForSessionByLegacySessionIdGetPagedAsync(legacySessionId, skip, take));

        /// <summary>The data types of the stored actions.</summary>
        public async Task<ApiResult<PagedCollectionOfNoahDataType>> GetUsedDataTypesAsync(int skip, int take)
        {
            var used = Cloud.Actions.All().Select(a => a.Data_Type).ToHashSet();
            return ApiClientManager.Ok(Table<NoahDataTypeInfo>.Page<PagedCollectionOfNoahDataType>(Cloud.DataTypes.Where(t => used.Contains(t.Code)).OrderBy(t => t.Code), skip, take));
        }

        public async Task<ApiResult<ActivityLogRecord>> CreateActivityLogEntryAsync(CreateActivityLogRequest r, string x_Correlation_ID = null)
            => ApiClientManager.Created(Cloud.ActivityLogs.Add(new ActivityLogRecord { Guid = Guid.NewGuid(), UserId = r.UserId, PatientId = r.PatientId, Description = r.Description, Timestamp = r.Timestamp }));

        /// <summary>The user accounts that have activity log records.</summary>
        public async Task<ApiResult<PagedCollectionOfCompleteUserAccount>> GetActivityLoggingWithUsersAsync(int skip, int take)
        {
            var loggingUserIds = Cloud.ActivityLogs.All().Select(l => l.UserId).ToHashSet();
            return ApiClientManager.Ok(Table<CompleteUserAccount>.Page<PagedCollectionOfCompleteUserAccount>(Cloud.UserAccounts.Where(u => loggingUserIds.Contains(u.LegacyId)).OrderBy(u => u.LegacyId), skip, take));
        }

        /// <summary>The connected apps last seen on or after the date (all of them without a date).</summary>
        public async Task<ApiResult<ConnectedAppsResponse>> GetConnectedAppsWithUsersAsync(DateTime? sinceDate)
            => ApiClientManager.Ok(new ConnectedAppsResponse { ConnectedApps = Cloud.ConnectedApps.Where(a => sinceDate == null || a.LastAccess >= sinceDate.Value) });
    }

    public class NoahEventsApiClient
    {
        public async Task<ApiResult<PagedCollectionOfEventSubscription>> GetEventSubscriptionsAsync(int skip, int take)
            => ApiClientManager.Ok(Table<EventSubscription>.Page<PagedCollectionOfEventSubscription>(Cloud.EventSubscriptions.All(), skip, take));

        public async Task<ApiResult<EventSubscription>> CreateEventSubscriptionAsync(CreateEventSubscriptionRequest r, string x_Correlation_ID = null)
            => ApiClientManager.Created(Cloud.EventSubscriptions.Add(new EventSubscription
            {
                Guid = Guid.NewGuid(), DisplayName = r.DisplayName, CallbackUrl = r.CallbackUrl, AuthenticationValue = r.AuthenticationValue,
                IncludedEventTypes = (r.IncludedEventTypes ?? new List<NamedEntity>()).ToList(),
                ExcludedEventTypes = (r.ExcludedEventTypes ?? new List<NamedEntity>()).ToList()
            }));
    }
}
