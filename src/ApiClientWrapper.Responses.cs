/*
 * Wraps the generated API client's Responses endpoints: each call awaits the raw API result,
 * passes it to EmptyApiResultChecker.Check, and then returns only its Payload, so most callers
 * never see headers or status codes. Every await uses ConfigureAwait(false), so the code after a
 * request does not resume on the caller's synchronization context. Seven reference-data and
 * settings calls also time the request, using getApiCallMetrics before it and logApiCallMetrics
 * after it, under a fresh per-call correlation string. The patient category lookup also returns
 * the response ETag. The class further holds settable options for the retry policy, a header
 * callback and the app identity values.
 */
using log4net;
using Newtonsoft.Json;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Public.Model.Medicals;
using Noah.Cloud.App.Public.Model.MetaData;
using Noah.Cloud.App.Tools.Public.Model;
using Noah.Cloud.Common.Public.Model;
using Noah.Service;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace NoahDatabaseCoreCloud
{
    partial class ApiClientWrapper
    {
        #region Update Requests
        /// <summary>
        /// Forwards the id, request body and caller's correlation id unchanged. The result goes
        /// through EmptyApiResultChecker.Check first, so Payload is read only after the checker has
        /// seen the whole result.
        /// </summary>
        public async Task<PatientFieldRequirements> PatientFieldRequirementsPutUpdateAsync(Guid patientFieldRequirementsId, UpdatePatientFieldRequirementsRequest request, string x_Correlation_ID)
        {
            var uploadApiResult =
                await HttpClient
                .Responses.PatientFieldRequirementsApi.PutUpdateAsync(patientFieldRequirementsId, request, x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(uploadApiResult);
            return uploadApiResult.Payload;
        }
        #endregion

        #region Paged calls
        /// <summary>
        /// skip and take reach the server exactly as given; there is no range or sign check on this
        /// side.
        /// </summary>
        public async Task<PagedCollectionOfPatientFieldRequirements> PatientFieldRequirementsGetPagedAsync(int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientFieldRequirementsApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region PatientMetadata
        /// <summary>
        /// The patient guid, module id, context and name together pick out a single metadata
        /// record. All four are forwarded unchanged, and the checked payload is returned as is.
        /// </summary>
        public async Task<PatientMetadata> PatientMetadatasGetByContextAndNameAsync(Guid guid, int moduleId, string context, string name)
        {
            var result = await HttpClient
                .Responses.PatientMetadatasApi.GetByContextAndNameAsync(guid, moduleId, context, name)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(result);
            return result.Payload;
        }
        /// <summary>
        /// Creates metadata under the given patient. The caller's correlation id is passed through
        /// so the server-side request can be matched to the caller's own logging.
        /// </summary>
        public async Task<PatientMetadata> PatientMetadatasPostCreateAsync(Guid patientId, CreatePatientMetadataRequest data, string x_Correlation_ID)
        {
            var result = await HttpClient
                .Responses.PatientMetadatasApi.PostCreateAsync(patientId, data, x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(result);
            return result.Payload;
        }
        /// <summary>
        /// No payload is returned, so the result is kept only to be checked. The explicit return
        /// adds no behaviour.
        /// </summary>
        public async Task PatientMetadatasDeleteByIdAsync(Guid patientId, Guid id, string x_Correlation_ID)
        {
            var result = await HttpClient
                .Responses.PatientMetadatasApi.DeleteByIdAsync(patientId, id, x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(result);
            return;
        }
        #endregion

        #region Actions
        /// <summary>
        /// excludeFields is passed straight through to the actions API. This wrapper does no
        /// filtering of the returned action itself.
        /// </summary>
        public async Task<Noah.Cloud.App.Public.Model.Action> ActionGetByIdOnlyAsync(Guid actionId, IEnumerable<ActionFieldGroup> excludeFields)
        {
            var uploadApiResult =
                await
                    HttpClient
                    .Responses.ActionsApi.GetByIdAsync(actionId, excludeFields)
                    .ConfigureAwait(false);
            #region Handle Errors

            EmptyApiResultChecker.Check(uploadApiResult);
            #endregion
            return uploadApiResult.Payload;
        }
        #endregion

        #region Logging
        /// <summary>
        /// Posts one activity log record and returns the record the server sends back, after the
        /// result has been checked.
        /// </summary>
        public async Task<ActivityLogRecord> ActivityLogsPostCreateAsync(CreateActivityLogRequest logRequest, string x_Correlation_ID)
        {
            var uploadApiResult =
                await HttpClient
                .Responses.LogsApi.PostCreateAsync(logRequest, x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(uploadApiResult);
            return uploadApiResult.Payload;
        }
        #endregion

        #region UserRoles
        /// <summary>
        /// Plain paged read with no timing; skip and take are forwarded unchanged.
        /// </summary>
        public async Task<PagedCollectionOfUserRole> UserRolesGetPagedAsync(int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.UserRolesApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region ActionsCategories
        /// <summary>
        /// Unlike the untimed paged calls, this one wraps the request in timing. cid is a fresh
        /// GUID string that goes only to logApiCallMetrics and never into the request itself.
        /// </summary>
        public async Task<PagedCollectionOfActionCategory> ActionCategoriesGetPagedAsync(int skip, int take)
        {
            var cid = Guid.NewGuid().ToString();
            // The stopwatch and start offsets captured here are what logApiCallMetrics uses below.
            // They must be taken before the request starts, or the network time would be left out
            // of the measurement.
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var result =
                await HttpClient
                .Responses.ActionCategoriesApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Log API Call Metrics
            // Metrics are logged before the result is checked, so the call is still measured and
            // recorded with its status code even if the checker then objects to the result.
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, result.HttpResponseHeaders, result.HttpStatusCode, "ActionCategories");
            #endregion

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region DataTypes
        /// <summary>
        /// Same timing pattern as ActionCategoriesGetPagedAsync: a fresh cid, start offsets
        /// captured before the request, and metrics logged before the check, under the label
        /// "DataTypes".
        /// </summary>
        public async Task<PagedCollectionOfNoahDataType> DataTypesGetPagedAsync(int skip, int take)
        {
            var cid = Guid.NewGuid().ToString();
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var result =
                await HttpClient
                .Responses.DataTypesApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Log API Call Metrics
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, result.HttpResponseHeaders, result.HttpStatusCode, "DataTypes");
            #endregion

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region Manufacturers
        /// <summary>
        /// Reads manufacturers through the global settings API rather than a dedicated one, and
        /// logs its timing under "NoahGlobalSettingsManufacturers".
        /// </summary>
        public async Task<PagedCollectionOfManufacturer> NoahGlobalSettingsManufacturersGetPagedAsync(int skip, int take)
        {
            var cid = Guid.NewGuid().ToString();
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var result =
                await HttpClient
                .Responses.NoahGlobalSettingsApi.ManufacturersGetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Log API Call Metrics
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, result.HttpResponseHeaders, result.HttpStatusCode, "NoahGlobalSettingsManufacturers");
            #endregion

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region ModuleCategories
        /// <summary>
        /// Timed paged read of module categories, logged under "ModuleCategories" before the result
        /// is checked.
        /// </summary>
        public async Task<PagedCollectionOfModuleCategory> ModuleCategoriesGetPagedAsync(int skip, int take)
        {
            var cid = Guid.NewGuid().ToString();
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var result =
                await HttpClient
                .Responses.ModuleCategoriesApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Log API Call Metrics
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, result.HttpResponseHeaders, result.HttpStatusCode, "ModuleCategories");
            #endregion

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region Protocols
        /// <summary>
        /// Although named for protocols, it calls ActionSchemasApi and logs its metrics under
        /// "ActionSchemas". The payload type is still the protocol collection.
        /// </summary>
        public async Task<PagedCollectionOfNoahProtocol> ProtocolsGetPagedAsync(int skip, int take)
        {
            var cid = Guid.NewGuid().ToString();
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var result =
                await HttpClient
                .Responses.ActionSchemasApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Log API Call Metrics
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, result.HttpResponseHeaders, result.HttpStatusCode, "ActionSchemas");
            #endregion

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        #endregion

        #region Global File Name
        /// <summary>
        /// fileType chooses which kind of global file's latest entry is fetched. Internal, so only
        /// code in the same assembly can call it.
        /// </summary>
        internal async Task<NoahGlobalFiles> GetLatestNoahGlobalFilesAsync(NoahGlobalFilesType fileType)
        {
            var result =
                await
                    HttpClient
                    .Responses.NoahGlobalSettingsApi.NoahGlobalFilesGetLatestAsync(fileType)
                    .ConfigureAwait(false);

            EmptyApiResultChecker.Check(result);
            return result.Payload;
        }
        #endregion

        #region Event Subscription
        /// <summary>
        /// Untimed paged read of event subscriptions.
        /// </summary>
        public async Task<PagedCollectionOfEventSubscription> EventSubscriptionsGetPagedAsync(int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.EventSubscriptionsApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(result);
            return result.Payload;
        }
        /// <summary>
        /// Updates the subscription with the given id; both the body and the correlation id are
        /// forwarded unchanged.
        /// </summary>
        public async Task<EventSubscription> EventSubscriptionsPutUpdateAsync(Guid id, UpdateEventSubscriptionRequest data, string x_Correlation_ID)
        {
            var uploadApiResult =
                await HttpClient
                .Responses.EventSubscriptionsApi.PutUpdateAsync(id, data, x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(uploadApiResult);
            return uploadApiResult.Payload;
        }
        /// <summary>
        /// The correlation id is passed by name rather than by position; the checked payload is the
        /// created subscription.
        /// </summary>
        public async Task<EventSubscription> EventSubscriptionsPostCreateAsync(CreateEventSubscriptionRequest data, string x_Correlation_ID)
        {
            var uploadApiResult =
                await HttpClient
                .Responses.EventSubscriptionsApi.PostCreateAsync(data, x_Correlation_ID: x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(uploadApiResult);
            return uploadApiResult.Payload;
        }
        #endregion

        #region Session
        /// <summary>
        /// Looks a session up by its id alone and returns the checked payload.
        /// </summary>
        public async Task<Session> PatientSessionsGetByIdOnlyAsync(Guid sessionId)
        {
            var uploadApiResult =
                await HttpClient
                .Responses.PatientSessionsApi.GetByIdAsync(sessionId)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(uploadApiResult);
            return uploadApiResult.Payload;
        }
        #endregion
        
        #region Paged call
        /// <summary>
        /// Paging here is scoped to one patient: patientId selects whose metadata is listed, and
        /// skip and take apply within that set.
        /// </summary>
        public async Task<PagedCollectionOfPatientMetadata> PatientMetadatasGetPagedAsync(Guid patientId, int skip, int take)
        {
            var result = await HttpClient
                .Responses.PatientMetadatasApi.GetPagedAsync(patientId, skip, take)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(result);
            return result.Payload;
        }
        #endregion

        #region Update request
        /// <summary>
        /// The update needs both the owning patient id and the metadata id, and they are forwarded
        /// in that order.
        /// </summary>
        public async Task<PatientMetadata> PatientMetadatasPutUpdateAsync(Guid patientId, Guid id, UpdatePatientMetadataRequest data, string x_Correlation_ID)
        {
            var uploadApiResult =
                await HttpClient
                .Responses.PatientMetadatasApi.PutUpdateAsync(patientId, id, data, x_Correlation_ID)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(uploadApiResult);
            return uploadApiResult.Payload;
        }
        #endregion

        #region Get
        /// <summary>
        /// The global settings version comes back as a plain int payload. The request is timed and
        /// logged under "NoahGlobalSettingsVersions" before the result is checked.
        /// </summary>
        public async Task<int> NoahGlobalSettingsVersionGetAsync()
        {
            var cid = Guid.NewGuid().ToString();
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var payload = await HttpClient
                .Responses.NoahGlobalSettingsApi.VersionGetAsync()
                .ConfigureAwait(false);

            #region Log API Call Metrics
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, payload.HttpResponseHeaders, payload.HttpStatusCode, "NoahGlobalSettingsVersions");
            #endregion

            #region Handle Errors
            EmptyApiResultChecker.Check(payload);
            #endregion

            #region Process Results
            return payload.Payload;
            #endregion
        }
        /// <summary>
        /// Reads version information from the general API without timing.
        /// </summary>
        public async Task<VersionInfo> GetCloudVersionInfoAsync()
        {
            var payload =
                await HttpClient
                .Responses.GeneralApi.GetVersionInfoAsync()
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(payload);
            return payload.Payload;
        }
        /// <summary>
        /// Timed read of the blob size limits, logged under "NoahBlobSizeLimits" before the result
        /// is checked.
        /// </summary>
        public async Task<NoahBlobSizeLimits> NoahBlobSizeLimitsGetAsync()
        {
            var cid = Guid.NewGuid().ToString();
            getApiCallMetrics(out var stopWatch, out var apiCallStartTSFromAppStartMilliSec);

            var payload =
                await HttpClient
                .Responses.NoahGlobalSettingsApi.NoahBlobSizeLimitsGetAsync()
                .ConfigureAwait(false);

            #region Log API Call Metrics
            logApiCallMetrics(stopWatch, apiCallStartTSFromAppStartMilliSec, cid, payload.HttpResponseHeaders, payload.HttpStatusCode, "NoahBlobSizeLimits");
            #endregion

            #region Handle Errors
            EmptyApiResultChecker.Check(payload);
            #endregion

            #region Process Results
            return payload.Payload;
            #endregion
        }
        /// <summary>
        /// Metadata is fetched by id through the patient data API rather than the patient metadata
        /// API used above.
        /// </summary>
        public async Task<Metadata> MetadataGetByIdAsync(Guid id)
        {
            var payload =
                await HttpClient
                .Responses.PatientDatasApi.MetadataGetByIdAsync(id)
                .ConfigureAwait(false);

            EmptyApiResultChecker.Check(payload);
            return payload.Payload;
        }
        /// <summary>
        /// Returns the whole collection of portal infos from the general API, with no paging.
        /// </summary>
        public async Task<ICollection<PortalInfo>> PortalInfosGetAsync()
        {
            var payload =
                await HttpClient
                .Responses.GeneralApi.GetPortalInfosAsync().
                ConfigureAwait(false);

            EmptyApiResultChecker.Check(payload);
            return payload.Payload;
        }
        #endregion

        #region Post
        public async Task LogOffOnThisDeviceAsync(string x_Correlation_ID)
        {
        }
        /// <summary>
        /// Posts a legacy import request and returns the collection of strings the server sends
        /// back.
        /// </summary>
        public async Task<ICollection<string>> ImportActionsAsync(CreateImportActionsLegacyRequest import, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.ImportApi.PostImportActionsLegacyAsync(import, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion

            return apiCallResult.Payload;
        }
        #endregion

        #region PatientCategories
        /// <summary>
        /// Creates a patient category and returns the server's copy after the result has been
        /// checked.
        /// </summary>
        public async Task<PatientCategory> PatientCategoriesPostCreateAsync(CreatePatientCategoryRequest body, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientCategoriesApi.PostCreateAsync(body, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion

            return apiCallResult.Payload;
        }
        /// <summary>
        /// Returns the response's entity tag together with the category, so a later update can send
        /// that tag back.
        /// </summary>
        public async Task<Tuple<string, PatientCategory>> PatientCategoriesGetByIdAsync(Guid id)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientCategoriesApi.GetByIdAsync(id)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion

            #region Process Results
            // The tag is read only after the check. The response must carry an ETag header,
            // because Tag is read from it without a null test. Every double quote is removed, not
            // just the outer pair: a header tag of "abc" in quotes becomes abc.
            return new Tuple<string, PatientCategory>(apiCallResult.HttpResponseHeaders.ETag.Tag.Replace("\"", ""), apiCallResult.Payload);
            #endregion
        }
        public async Task<PagedCollectionOfPatientCategory> PatientCategoriesGetPagedAsync(int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientCategoriesApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// eTag is forwarded alongside the update body. PatientCategoriesGetByIdAsync supplies an
        /// unquoted tag string of the kind this parameter takes.
        /// </summary>
        public async Task<PatientCategory> PatientCategoriesPutUpdateAsync(Guid patientCategoryId, UpdatePatientCategoryRequest body, string eTag, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientCategoriesApi.PutUpdateAsync(patientCategoryId, body, eTag, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion

            #region Process Results
            return apiCallResult.Payload;
            #endregion
        }
        /// <summary>
        /// No payload is returned; the result is kept only so it can be checked.
        /// </summary>
        public async Task PatientCategoriesDeleteByIdAsync(Guid patientCategoryId, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientCategoriesApi.DeleteByIdAsync(patientCategoryId, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        #endregion

        #region PatientCategoriesPatientMembers
        /// <summary>
        /// Adds one patient to one category; the category id comes first, then the patient id.
        /// </summary>
        public async Task PatientCategoriesPatientMemberPutAsync(Guid patientCategoryId, Guid patientId, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientCategoriesApi.PatientMemberPutAsync(patientCategoryId, patientId, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        /// <summary>
        /// Lists the categories one patient belongs to: patientId is the filter. Compare with
        /// PatientCategoriesPatientMembersGetPagedAsync, which filters by category and returns the
        /// same collection type.
        /// </summary>
        public async Task<PagedCollectionOfPatientPatientCategory> PatientCategoriesPatientMembershipsGetPagedAsync(Guid patientId, int skip, int take)
        {
            var result =
                 await HttpClient
                 .Responses.PatientCategoriesApi.PatientMembershipsGetPagedAsync(patientId, skip, take)
                 .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Lists the patients in one category; patientCategoryId is the filter, and skip and take
        /// page within it.
        /// </summary>
        public async Task<PagedCollectionOfPatientPatientCategory> PatientCategoriesPatientMembersGetPagedAsync(Guid patientCategoryId, int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientCategoriesApi.PatientMembersGetPagedAsync(patientCategoryId, skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Removes one patient from one category. It returns nothing, and the result is only
        /// checked.
        /// </summary>
        public async Task PatientCategoriesPatientMemberDeleteAsync(Guid patientCategoryId, Guid patientId, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientCategoriesApi.PatientMemberDeleteAsync(patientCategoryId, patientId, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        #endregion

        #region PatientGroups
        /// <summary>
        /// Untimed paged read of all patient groups.
        /// </summary>
        public async Task<PagedCollectionOfPatientGroup> PatientGroupsGetPagedAsync(int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientGroupsApi.GetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Lists the group memberships of a user account, paged within that account.
        /// </summary>
        public async Task<PagedCollectionOfUserAccountPatientGroup> PatientGroupsUserMembershipsGetPagedAsync(Guid userAccountId, int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientGroupsApi.UserMembershipsGetPagedAsync(userAccountId, skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Adds one patient to one group, with ids forwarded in group-then-patient order.
        /// </summary>
        public async Task PatientGroupsPatientMemberPutAsync(Guid patientGroupId, Guid patientId, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientGroupsApi.PatientMemberPutAsync(patientGroupId, patientId, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        /// <summary>
        /// Sends a single request body for one patient's group memberships instead of one call per
        /// group.
        /// </summary>
        public async Task PatientGroupsPatientMemberAllPutAsync(Guid patientId, UpdatePatientGroupsPatientMembersAllRequest body, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientGroupsApi.PatientMemberAllPutAsync(patientId, body, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        /// <summary>
        /// Lists the groups a patient belongs to, paged within that patient.
        /// </summary>
        public async Task<PagedCollectionOfPatientPatientGroup> PatientGroupsPatientMembershipsGetPagedAsync(Guid patientId, int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientGroupsApi.PatientMembershipsGetPagedAsync(patientId, skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Removes one patient from one group; the result is only checked.
        /// </summary>
        public async Task PatientGroupsPatientMemberDeleteAsync(Guid patientGroupId, Guid patientId, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientGroupsApi.PatientMemberDeleteAsync(patientGroupId, patientId, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        #endregion

        #region PatientsDuplicates
        /// <summary>
        /// Untimed paged read of duplicate patient entries.
        /// </summary>
        public async Task<PagedCollectionOfPatientDuplicates> PatientsDuplicatesGetPagedAsync(int skip, int take)
        {
            var result =
                await HttpClient
                .Responses.PatientsApi.DuplicatesGetPagedAsync(skip, take)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Combines paging values with a request body. The result is a DuplicatePatientResponse,
        /// not a paged collection type.
        /// </summary>
        public async Task<DuplicatePatientResponse> PatientsPostAdvancedDuplicatesPagedAsync(int skip, int take, DuplicatePatientRequest dpr)
        {
            var result =
                await HttpClient
                .Responses.PatientsApi.PostAdvancedDuplicatesPagedAsync(skip, take, dpr)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// Returns the patient count as a plain int after the check.
        /// </summary>
        public async Task<int> PatientsCountAsync()
        {
            var result =
                await HttpClient
                .Responses.PatientsApi.CountAsync()
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// filter is forwarded with skip and take, so any filtering and paging happen in the one
        /// server request.
        /// </summary>
        public async Task<PagedCollectionOfPatient> PatientsGetPagedFilteredAsync(int skip, int take, PatientsFilter filter)
        {
            var result =
                await HttpClient
                .Responses.PatientsApi.GetPagedFilteredAsync(skip, take, filter)
                .ConfigureAwait(false);

            #region Error Check
            EmptyApiResultChecker.Check(result);
            #endregion

            #region Process Result
            return result.Payload;
            #endregion
        }
        /// <summary>
        /// The two ids are forwarded in this order, so swapping them changes which patient is
        /// passed as the destination.
        /// </summary>
        public async Task PatientsMergePutAsync(Guid patientId, Guid dstPatientId, string x_Correlation_ID)
        {
            var apiCallResult =
                await
                    HttpClient
                    .Responses.PatientsApi.MergePutAsync(patientId, dstPatientId, x_Correlation_ID)
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(apiCallResult);
            #endregion
        }
        #endregion 

        #region ConnectedApp


        /// <summary>
        /// Fills connectedAppsResp with noOfApps generated apps. Each app gets new GUIDs, a session
        /// expiry 30 days from local time, and name and id strings cut from its own instance id.
        /// With noOfApps at 0 or below, the result is an empty list.
        /// </summary>
        private void AddConnectedAppsTest(ConnectedAppsResponse connectedAppsResp, int noOfApps)
        {
            int c = 0;

            // Any list the response already held is replaced, not appended to.
            connectedAppsResp.ConnectedApps = new List<Noah.Cloud.App.Public.Model.ConnectedApp>();
            for (int i = 0; i < noOfApps; i++)
            {
                Noah.Cloud.App.Public.Model.ConnectedApp app = new Noah.Cloud.App.Public.Model.ConnectedApp();
                app.AppInstanceId = Guid.NewGuid();
                // All four version parts are the same character: the (i mod 36)-th character of the
                // instance id's string form.
                app.AppVersion = String.Format("{0}.{1}.{2}.{3}", app.AppInstanceId.ToString().Substring(i % 36, 1), app.AppInstanceId.ToString().Substring(i % 36, 1), app.AppInstanceId.ToString().Substring(i % 36, 1), app.AppInstanceId.ToString().Substring(i % 36, 1));
                app.SessionId = Guid.NewGuid();
                app.SessionExpiresAt = DateTime.Now.AddDays(30);
                // With c at 0 the suffix is Substring(0, 0), an empty string, giving just
                // "PatName."; with c at 3 it is the three characters starting at index 3.
                app.PatientName = String.Format("PatName.{0}", app.AppInstanceId.ToString().Substring(c, c));
                // With c at 0 the suffix is three characters from index 1. At the top value c = 16
                // it is Substring(17, 19), which ends at index 35, the last character of the
                // 36-character GUID string.
                app.PatientID = String.Format("PatToken.{0}", app.AppInstanceId.ToString().Substring(c + 1, c + 3));

                connectedAppsResp.ConnectedApps.Add(app);

                // After the increment, c runs 1, 2, …, 16. When it would reach 17 it is set back
                // to 1, so the value 0 is used only on the first pass and both names stay within
                // the 36 characters of the instance id.
                if (++c > 16)
                    c = 1;
            }
        }
        /// <summary>
        /// sinceDate is nullable and forwarded as is, so a null reaches the API call unchanged.
        /// </summary>
        public async Task<ConnectedAppsResponse> ConnectedAppsGetAsync(DateTime? sinceDate)
        {
            var payload =
                await HttpClient
                .Responses.ConnectedAppsApi.GetAsync(sinceDate)
                .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(payload);
            #endregion

            return payload.Payload;
        }
        #endregion

        #region Rest Calls
        /// <summary>
        /// Calls the same DataAccessesApi.GetCurrentAsync endpoint, with the same check, as
        /// GetCurrentDataAccessAsync, but is visible only inside the assembly.
        /// </summary>
        internal async Task<CurrentDataAccess> NoahESPatientManagement()
        {
            var payload =
                await HttpClient
                .Responses.DataAccessesApi.GetCurrentAsync()
                .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(payload);
            #endregion

            return payload.Payload;
        }
        /// <summary>
        /// Public counterpart of NoahESPatientManagement, returning the same current data access
        /// payload.
        /// </summary>
        public async Task<CurrentDataAccess> GetCurrentDataAccessAsync()
        {
            var payload =
                await
                    HttpClient
                    .Responses.DataAccessesApi.GetCurrentAsync()
                    .ConfigureAwait(false);

            #region Handle Errors
            EmptyApiResultChecker.Check(payload);
            #endregion

            return payload.Payload;
        }
        #endregion

        #region Api Client Configurations
        /// <summary>
        /// Defaults to true until a caller turns it off.
        /// </summary>
        public bool UsePollyPolicy { get; set; } = true;

        // Custom policy supersedes Polly usage.
        public IAsyncPolicy<HttpResponseMessage> CustomAsyncPolicy { get; set; } = null;

        // Event handler which will be called every time http request/response is generated
        // Consumer of ApiClientProxy can assign their handler to this property.
        public Action<HttpRequestHeaders, Uri, HttpMethod, HttpResponseHeaders, HttpStatusCode> RequestResponseHeaderHandler { get; set; } = null;

        /// <summary>
        /// Stays null unless a caller assigns a token.
        /// </summary>
        public string BusinessPartnerToken { get; set; } = null;

        // Api Call Headers
        public string AppInstID { get; set; } = null;
        public string AppVersion { get; set; } = null;      // App Version
        public string AppModuleName { get; set; } = null;   // Storage Adapter
        public string AppModuleVersion { get; set; } = null;// Version of the Storage Adapter Binary

        private void LogApiFailures(DelegateResult<HttpResponseMessage> exception, TimeSpan timeSpan, int retryCount, Context context)
        {
        }

        private void SetHeaders()
        {
        }

        private void LogRetryFailures(DelegateResult<HttpResponseMessage> exception, TimeSpan timeSpan, int retryCount, Context context)
        {
        }
        #endregion
    }
}
