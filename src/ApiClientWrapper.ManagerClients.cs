using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.ApiClient;
using Noah.Cloud.App.Tools.Public.Model;
using Noah.Cloud.Common.Public.Model;
using Action = Noah.Cloud.App.Public.Model.Action;
using Noah.Cloud.Common.Public.Extensions;

namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// Wraps the new cloud APIs to match the older APIs used against the legacy system.
    /// Consuming methods are kept the same or have only minimal changes to ease the transition.
    /// </summary>
    internal partial class ApiClientWrapper
    {
        /// <summary>
        /// Creates a new Action
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="x_Correlation_ID">The x_ correlation_ ID. Used for logging purposes to identify certain actions in app insights when required.</param>
        /// <returns></returns>
        public async Task<Action> CreateActionLegacyAsync(CreateActionLegacyRequest request, string x_Correlation_ID = null)
        {
            // Stays null when the call throws and the handler below returns, so callers must allow
            // for a null Action.
            Action result = null;

            try
            {
                // The timing covers only the awaited client call. If the call throws, the watch is
                // never stopped and no timing is logged.
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                ApiResult<Action> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().AddActionLegacyAsync(request, x_Correlation_ID);
                stopWatch.Stop();

                // Elapsed.TotalMilliseconds is fractional, so a 12.5 ms call logs as 12.5. The
                // message is built by concatenation before it reaches the logger.
                Log.DebugFormatted("ApiClientWrapper.CreateActionLegacyAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("CreateActionLegacyAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                // Runs after the local error log, so the message and stack trace are recorded
                // whatever the handler does.
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.CreateActionLegacyAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets an existing action.
        /// </summary>
        /// <param name="actionId">The action identifier.</param>
        /// <param name="excludeFields">Any fields to exclude from data to improve performance. Heavy calls can use 'Header' to partially load data.</param>
        public async Task<Action> GetActionAsync(Guid actionId, IEnumerable<ActionFieldGroup> excludeFields = null)
        {
            // Null when the call fails and the handler returns.
            Action result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // Passing null for excludeFields forwards null to the client unchanged.
                ApiResult<Action> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetActionAsync(actionId, excludeFields);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                
                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets an action using the legacy identifier.
        /// </summary>
        /// <param name="legacyActionId">The action identifier.</param>
        /// <param name="excludeFields">Any fields to exclude from data to improve performance. Heavy calls can use 'Header' to partially load data.</param>
        public async Task<Action> GetActionLegacyAsync(int legacyActionId, IEnumerable<ActionFieldGroup> excludeFields = null)
        {
            // Null when the call fails and the handler returns.
            Action result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // This looks up the action by its integer legacy identifier rather than its Guid.
                ApiResult<Action> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetActionLegacyAsync(legacyActionId, excludeFields);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionLegacyAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionLegacyAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionLegacyAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets the distinct module groups.
        /// </summary>
        public async Task<ICollection<int>> GetDistinctModuleGroupsAsync()
        {
            // Null when the call fails and the handler returns.
            List<int> ids = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                ApiResult<List<int>> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetDistinctModuleGroupsAsync();
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetDistinctModuleGroupsAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                ids = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetDistinctModuleGroupsAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetDistinctModuleGroupsAsync, exception);
            }

            return ids;
        }

        /// <summary>
        /// Gets a collection of all actions for a patient limited to the provided data types if the parameter is not <c>null</c>.
        /// </summary>
        /// <param name="legacyPatientId">The legacy patient identifier.</param>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        /// <param name="dataTypes">The data types. If you provide <c>null</c> then all actions for all data types will be returned in the collection.</param>
        public async Task<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction> GetActionsForPatientAsync(int legacyPatientId, int skip = 0, int take = 500000, IEnumerable<int> dataTypes = null)
        {
            // This is the Tools namespace PagedCollectionOfAction, which is a different type from
            // the App namespace one returned by GetActionsForModuleAsync. The full names keep the
            // two apart.
            Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // Uses the Tools client, while the module query below uses the Actions client. A
                // null dataTypes value is forwarded as is.
                ApiResult<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction> apiResult = await ApiClientManager.Instance.NoahToolsApiClientAsync().GetActionsForPatientAsync(legacyPatientId, skip, take, dataTypes);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionsForPatientAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionsForPatientAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionsForPatientAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of all actions for a module.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        public async Task<Noah.Cloud.App.ApiClient.PagedCollectionOfAction> GetActionsForModuleAsync(int moduleId, int skip = 0, int take = 500000)
        {
            // This is the App namespace PagedCollectionOfAction, which is not interchangeable with
            // the Tools type used for patient and session queries.
            Noah.Cloud.App.ApiClient.PagedCollectionOfAction result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The default take of 500000 asks for what is in effect the whole set in a single
                // page.
                ApiResult<Noah.Cloud.App.ApiClient.PagedCollectionOfAction> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetActionsForModuleAsync(moduleId, skip, take);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionsForModuleAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionsForModuleAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionsForModuleAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of actions for a session.
        /// </summary>
        /// <param name="legacysessionId">The legacysession identifier.</param>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        public async Task<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction> GetActionsForSessionAsync(int legacysessionId, int skip = 0, int take = 500000)
        {
            // Null when the call fails and the handler returns.
            Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The session is identified by its legacy integer id, and the query goes through
                // the Tools client.
                ApiResult<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction> apiResult = await ApiClientManager.Instance.NoahToolsApiClientAsync().GetActionsForSessionAsync(legacysessionId, skip, take);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionsForSessionAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionsForSessionAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionsForSessionAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of actions from a list of legacy IDs identifying each action.
        /// </summary>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        /// <param name="legacyIds">The legacy identifiers.</param>
        public async Task<PagedCollectionOfActionPreviewInfo> GetActionPreviewsAsync(int skip, int take, IEnumerable<int> legacyIds)
        {
            // Stays null if the call throws and the handler returns, because the empty-collection
            // fallback only runs on success.
            PagedCollectionOfActionPreviewInfo result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The client takes the identifiers first and the paging values after, which is the
                // reverse of this method's parameter order. Keep the arguments mapped by position
                // when editing.
                ApiResult<PagedCollectionOfActionPreviewInfo> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetActionPreviewsAsync(legacyIds, skip, take);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionPreviewsAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                // Unlike the other calls, this one turns a null payload into an empty collection,
                // so a successful call never returns null. After a caught exception the result is
                // still null.
                result = apiResult.Data ?? new PagedCollectionOfActionPreviewInfo();
            }
            catch (Exception exception)
            {
                Log.Error("GetActionPreviewsAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionPreviewsAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets a preview of an action.
        /// </summary>
        /// <param name="actionId">The action identifier.</param>
        public async Task<ActionPreview> GetActionPreviewAsync(Guid actionId)
        {
            // Null when the call fails and the handler returns.
            ActionPreview result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The Guid argument selects this overload. The int overload below looks the
                // preview up by legacy id.
                ApiResult<ActionPreview> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetActionPreviewAsync(actionId);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionPreviewAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionPreviewAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionPreviewAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets a preview of an action.
        /// </summary>
        /// <param name="legacyactionId">The legacy action identifier.</param>
        public async Task<ActionPreview> GetActionPreviewAsync(int legacyactionId)
        {
            // Null when the call fails and the handler returns.
            ActionPreview result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The int argument resolves to the legacy-id overload of the client call. Both
                // overloads log under the same method name, so log entries do not show which one
                // ran.
                ApiResult<ActionPreview> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().GetActionPreviewAsync(legacyactionId);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetActionPreviewAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetActionPreviewAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetActionPreviewAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Creates a new action preview.
        /// </summary>
        /// <param name="actionId">The action identifier.</param>
        /// <param name="createActionPreview">The request body.</param>
        /// <param name="x_Correlation_ID">The x correlation identifier. Used for logging purposes to identify certain actions in app insights when required.</param>
        public async Task<ActionPreview> CreateActionPreviewAsync(Guid actionId, CreatePreviewRequest createActionPreview, string x_Correlation_ID = null)
        {
            // Null when the call fails and the handler returns.
            ActionPreview result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The preview is attached to the action identified by the Guid, and the
                // correlation id is forwarded unchanged, including when it is null.
                ApiResult<ActionPreview> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().AddActionPreviewAsync(actionId, createActionPreview, x_Correlation_ID);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.CreateActionPreviewAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("CreateActionPreviewAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.CreateActionPreviewAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Updates an action preview.
        /// </summary>
        /// <param name="legacyactionId">The legacy action identifier.</param>
        /// <param name="updateActionPreview">The request body.</param>
        /// <param name="x_Correlation_ID">The x correlation identifier. Used for logging purposes to identify certain actions in app insights when required.</param>
        public async Task<ActionPreview> UpdateActionPreviewLegacyAsync(int legacyactionId, UpdatePreviewLegacyRequest updateActionPreview, string x_Correlation_ID = null)
        {
            // Null when the call fails and the handler returns.
            ActionPreview result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                ApiResult<ActionPreview> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().UpdateActionPreviewLegacyAsync(legacyactionId, updateActionPreview, x_Correlation_ID);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.UpdateActionPreviewLegacyAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("UpdateActionPreviewLegacyAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.UpdateActionPreviewLegacyAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Updates an action.
        /// </summary>
        /// <param name="legacyActionId">The action identifier.</param>
        /// <param name="request">The request.</param>
        /// <param name="eTag">The e tag.</param>
        /// <param name="x_Correlation_ID">The x correlation identifier. Used for logging purposes to identify certain actions in app insights when required.</param>
        public async Task<Action> UpdateActionLegacyAsync(int legacyActionId, UpdateActionLegacyRequest request, string eTag, string x_Correlation_ID = null)
        {
            // Null when the call fails and the handler returns.
            Action result = null;

            // Surrounding double quotes are stripped before the tag is sent, so a quoted value
            // such as "\"abc\"" goes out as abc. Only quote characters at either end are removed,
            // not whitespace. A null tag is passed on unchanged.
            if (eTag != null)
                eTag = eTag.Trim('"');

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The trimmed tag is sent along with the request, so the quote handling above
                // affects what the service receives.
                ApiResult<Action> apiResult = await ApiClientManager.Instance.NoahActionsApiClientAsync().UpdateActionLegacyAsync(legacyActionId, request, eTag, x_Correlation_ID);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.UpdateActionLegacyAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("UpdateActionLegacyAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.UpdateActionLegacyAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Deletes an action preview.
        /// </summary>
        /// <param name="legacyactionId">The legacyaction identifier.</param>
        /// <param name="x_Correlation_ID">The x correlation identifier. Used for logging purposes to identify certain actions in app insights when required.</param>
        public async Task DeleteActionPreviewLegacyAsync(int legacyactionId, string x_Correlation_ID = null)
        {
            // There is no return value. A failure is only visible through the log and the handler.
            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The client's response is discarded; only completion or an exception matters
                // here.
                await ApiClientManager.Instance.NoahActionsApiClientAsync().DeleteActionPreviewLegacyAsync(legacyactionId, x_Correlation_ID);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.DeleteActionPreviewLegacyAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);
            }
            catch (Exception exception)
            {
                // Only the message is logged here, not the stack trace.
                Log.Error("DeleteActionPreviewLegacyAsync: " + exception.Message);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.DeleteActionPreviewLegacyAsync, exception);
            }
        }

        /// <summary>
        /// Gets the data types associated with the current subscription.
        /// </summary>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        public async Task<Noah.Cloud.App.ApiClient.PagedCollectionOfNoahDataType> GetUsedDataTypesAsync(int skip = 0, int take = 500000)
        {
            // The declared type comes from the App namespace even though the call goes through the
            // Tools client.
            Noah.Cloud.App.ApiClient.PagedCollectionOfNoahDataType result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                ApiResult<Noah.Cloud.App.ApiClient.PagedCollectionOfNoahDataType> apiResult = await ApiClientManager.Instance.NoahToolsApiClientAsync().GetUsedDataTypesAsync(skip, take);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetUsedDataTypesAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetUsedDataTypesAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetUsedDataTypesAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Creates a new activity log entry for the provided event (Log file operation).
        /// </summary>
        /// <param name="logRequest">The request.</param>
        /// <param name="x_Correlation_ID">The x_ correlation_ identifier. Used for logging purposes to identify certain actions in app insights when required.</param>
        /// <returns></returns>
        public async Task<ActivityLogRecord> CreateActivityLogEntryAsync(CreateActivityLogRequest logRequest, string x_Correlation_ID = null)
        {
            // Null when the call fails and the handler returns.
            ActivityLogRecord result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                ApiResult<ActivityLogRecord> apiResult = await ApiClientManager.Instance.NoahToolsApiClientAsync().CreateActivityLogEntryAsync(logRequest, x_Correlation_ID);
                stopWatch.Stop();

                // The log text and the handler key use the name LogFileOperationAsync rather than
                // this method's name. Search the logs under that name.
                Log.DebugFormatted("ApiClientWrapper.LogFileOperationAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("LogFileOperationAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.LogFileOperationAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets the activity log file entries application operations for the current subscription.
        /// </summary>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        public async Task<PagedCollectionOfCompleteUserAccount> GetFileOperationsWithUsersAsync(int skip = 0, int take = 500000)
        {
            // Null when the call fails and the handler returns.
            PagedCollectionOfCompleteUserAccount result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The underlying client call is GetActivityLoggingWithUsersAsync, which is not the
                // same as this wrapper's name.
                ApiResult<PagedCollectionOfCompleteUserAccount> apiResult = await ApiClientManager.Instance.NoahToolsApiClientAsync().GetActivityLoggingWithUsersAsync(skip, take);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetFileOperationsWithUsersAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetFileOperationsWithUsersAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetFileOperationsWithUsersAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets the connected applications with user information based on the last access date. It will return any applications with the sinceDate or after.
        /// </summary>
        /// <param name="sinceDate">The since date.</param>
        public async Task<ConnectedAppsResponse> GetConnectedAppsLastAccessAsync(DateTime? sinceDate)
        {
            // Null when the call fails and the handler returns.
            ConnectedAppsResponse result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // sinceDate is forwarded as is, including when it is null.
                ApiResult<ConnectedAppsResponse> apiResult = await ApiClientManager.Instance.NoahToolsApiClientAsync().GetConnectedAppsWithUsersAsync(sinceDate);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetConnectedAppsLastAccessAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetConnectedAppsLastAccessAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetConnectedAppsLastAccessAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of all event subscriptions
        /// </summary>
        /// <param name="skip">How many records to skip at the beginning of the collection. Used for paging.</param>
        /// <param name="take">How many records to include at the beginning of the collection. Used for paging.</param>
        public async Task<PagedCollectionOfEventSubscription> GetEventSubscriptionsAsync(int skip = 0, int take = 500000)
        {
            // Null when the call fails and the handler returns.
            PagedCollectionOfEventSubscription result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // Goes through the Events client. The default take of 500000 fetches what is in
                // effect every subscription at once.
                ApiResult<PagedCollectionOfEventSubscription> apiResult = await ApiClientManager.Instance.NoahEventsApiClientAsync().GetEventSubscriptionsAsync(skip, take);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.GetEventSubscriptionsAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("GetEventSubscriptionsAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.GetEventSubscriptionsAsync, exception);
            }

            return result;
        }

        /// <summary>
        /// Creates a new event subscription.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="x_Correlation_ID">The x_ correlation_ ID. Used for logging purposes to identify certain actions in app insights when required.</param>
        public async Task<EventSubscription> CreateEventSubscriptionAsync(CreateEventSubscriptionRequest data, string x_Correlation_ID = null)
        {
            // Null when the call fails and the handler returns.
            EventSubscription result = null;

            try
            {
                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                // The correlation id is forwarded unchanged, so a null value reaches the client as
                // null.
                ApiResult<EventSubscription> apiResult = await ApiClientManager.Instance.NoahEventsApiClientAsync().CreateEventSubscriptionAsync(data, x_Correlation_ID);
                stopWatch.Stop();

                Log.DebugFormatted("ApiClientWrapper.CreateEventSubscriptionAsync : response time in milliseconds: " + stopWatch.Elapsed.TotalMilliseconds);

                result = apiResult.Data;
            }
            catch (Exception exception)
            {
                Log.Error("CreateEventSubscriptionAsync: " + exception.Message + Environment.NewLine + exception.StackTrace);
                DBA.HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName.CreateEventSubscriptionAsync, exception);
            }

            return result;
        }
    }
}
