/*
 * Bridges the host's Noah4 record types and the cloud API. Each method maps the Noah4 object to a
 * request with the mapper, calls the API client and maps the answer back. The cloud keys records
 * by Guid, while the Noah4 side uses integer legacy ids. So reads and writes record the
 * Guid-to-legacy-id pair in the legacy-id caches, and writes also note the record's Guid in the
 * event-origin cache under the kind of change. Updates first read the stored record for its ETag
 * and send it with the put. Where the record may not exist yet, a not-found answer turns the
 * update into a create.
 */
namespace NoahDatabaseCoreCloud
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AutoMapper;
    using log4net;
    using Noah.Cloud.App.Public.Model;
    using Noah.Cloud.App.Tools.Public.Model;
    using Noah.Cloud.Common.Public.Model;
    using Noah.Cloud.App.Public.Model.AdvancedSearch;
    using NoahDatabaseCoreCloud.Helpers;
    using NoahDatabaseCoreCloud.Helpers.Caches;
    using NoahDatabaseCoreCloud.Model.Mapper;
    using NoahSystemCS_SharedLib;
    using NoahSystemCS_SharedLib.DatabaseSharedClasses;
    using NoahWebIntegration;

    public partial class CloudDataManager : IDisposable
    {
        /// <summary>
        /// One logger for the class; all the static log helpers below write through it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(CloudDataManager));

        /// <summary>
        /// The data manager created last; set by the constructor, cleared by Dispose.
        /// </summary>
        public static CloudDataManager Current { get; private set; }

        /// <summary>
        /// The name of the audiogram file format, set by the static constructor.
        /// </summary>
        internal static string AudFileFmtName { get; private set; }

        /// <summary>
        /// Made once in the constructor and used by every call. It is also handed to the caches so
        /// they can make their own calls.
        /// </summary>
        internal ApiClientWrapper ApiClient { get; private set; }
        /// <summary>
        /// Only two parts are used here: the category legacy-id map and the deleted-patients
        /// record.
        /// </summary>
        internal CacheManager TransportCache { get; private set; }
        /// <summary>
        /// Built from CloudMapperProfile alone, so only the type pairs set up in that profile can
        /// be mapped.
        /// </summary>
        internal IMapper Mapper { get; private set; }
        /// <summary>
        /// This and the blob limits below are loaded once at start and are not reloaded here.
        /// </summary>
        public CloudVersionInfo CloudVersionInfo { get; private set; }
        public DatabaseBlobs DatabaseBlobSizes { get; private set; }

        /// <summary>
        /// The event subscription of this machine, kept current at start.
        /// </summary>
        public Guid EventSubscriptionGuid { get; private set; }

        /// <summary>
        /// Connects to the cloud with the given connection settings: builds the API client
        /// wrapper, the caches and the mapper, reads the cloud version and blob limits and keeps
        /// the event subscription of this machine current.
        /// </summary>
        public CloudDataManager(string baseUrl, string tokenEndpointUrl, string clientId, string clientSecret, string extraClientScopes, Guid tenantId)
        {
            // The client, caches and mapper are all built before the start-up calls, since those
            // calls already map their answers.
            ApiClient = new ApiClientWrapper(baseUrl, true, tokenEndpointUrl, clientId, clientSecret, extraClientScopes, tenantId);
            TransportCache = new CacheManager();
            Mapper = new MapperConfiguration(cfg => cfg.AddProfile<CloudMapperProfile>()).CreateMapper();

            // The start-up calls run on the thread pool and the constructor blocks until they end.
            // The awaits therefore never resume on the caller's synchronization context, which the
            // blocked caller would hold. A failure in any call is thrown out of the constructor.
            Task.Run(async () =>
            {
                CloudVersionInfo = Mapper.Map<CloudVersionInfo>(await ApiClient.GetCloudVersionInfoAsync());
                DatabaseBlobSizes = Mapper.Map<DatabaseBlobs>(await ApiClient.NoahBlobSizeLimitsGetAsync());

                // The callback URL is built from the local web application's scheme and port. A
                // subscription counts as this machine's only when its callback URL equals this
                // exact string.
                var callbackUrl = $"{(LocalWebApplication.IsHttps ? "https" : "http")}://localhost:{LocalWebApplication.Port}/api/eventreceiver";
                // All subscriptions are read as one page of up to int.MaxValue entries, and the
                // first one with a matching URL is taken.
                var subscription = (await ApiClient.EventSubscriptionsGetPagedAsync(0, int.MaxValue)).Data
                    .FirstOrDefault(s => s.CallbackUrl == callbackUrl);
                // A found subscription is brought up to all event types; otherwise a new one is
                // made. Either way the resulting Guid is kept.
                EventSubscriptionGuid = subscription != null
                    ? await EnsureSubscribedAllEventTypesAsync(subscription)
                    : await CreateNewEventSubscriptionAsync();
            }).GetAwaiter().GetResult();
            // Set only after start-up has succeeded, so a constructor that throws never becomes
            // Current.
            Current = this;
        }

        #region Logging
        internal static void LogError(string message)
        {
            log.Error(message);
        }

        /// <summary>
        /// Logs the exception type and the combined messages, and passes the exception itself so
        /// the logger can record its details.
        /// </summary>
        internal static void LogError(Exception ex)
        {
            log.Error($"{ex.GetType()}, {ex.GetCombinedMessages()}", ex);
        }

        internal static void LogMessage(string message)
        {
            log.Info(message);
        }
        #endregion

        /// <summary>
        /// Uses the local clock's UTC time; no call to the cloud is made.
        /// </summary>
        internal static DateTime GetServerTime()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Runs the online action; when it fails or does not end within the given seconds, this
        /// is logged and the offline action runs instead.
        /// </summary>
        internal async Task LogOffUntilOnlineAsync(string operation, int seconds, Func<Task> online, System.Action offline)
        {
            // A synchronous throw from online() lands in the same catch as a failed or late task.
            try
            {
                var call = online();
                // The online task races a delay. For example, with seconds = 5, a call that ends
                // after 2 s wins the race, while one still running at 5 s loses and a
                // TimeoutException is raised.
                if (await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(seconds))) != call)
                    throw new TimeoutException($"{operation} did not end within {seconds} s.");
                // Awaiting the finished call rethrows its exception, so a call that failed quickly
                // also ends in the offline branch.
                await call;
            }
            catch (Exception ex)
            {
                LogError($"{operation} failed, working offline: {ex.GetCombinedMessages()}");
                // The offline action runs only after the failure is logged, and an exception from
                // the offline action itself is not caught here.
                offline();
            }
        }

        #region Noah4 lookups
        internal async Task<Patient> GetPatientNoah4Async(Guid patientGuid)
        {
            // Item2 of the answer is the patient; Item1, which the update path uses as the ETag,
            // is dropped.
            return (await ApiClient.PatientsGetByIdAsync(patientGuid, null)).Item2;
        }

        internal async Task<PatientGroup> GetPatientGroupNoah4Async(Guid patientGroupGuid)
        {
            // All patient groups are read in one page and filtered here. SingleOrDefault gives
            // null when no group matches and throws when two share the Guid.
            return (await ApiClient.PatientGroupsGetPagedAsync(0, int.MaxValue)).Data
                .SingleOrDefault(g => g.Guid.Guid == patientGroupGuid);
        }

        internal async Task<CompleteUserAccount> GetUserNoah4Async(Guid userGuid)
        {
            return await UsersCache.GetSrcUserByGuidAsync(userGuid, Mapper, ApiClient);
        }
        #endregion

        #region Patients
        internal async Task<Noah4Patient> GetNoah4PatientAsync(int legacyPatientId)
        {
            // Reading by legacy id also records the Guid pair in the patient legacy-id cache
            // before the patient is mapped.
            var patient = (await ApiClient.PatientsGetByLegacyIdAsync(legacyPatientId, null)).Item2;
            PatientLegacyIdsCache.SetValues(patient.Guid, legacyPatientId);
            return Mapper.Map<Noah4Patient>(patient);
        }

        /// <summary>
        /// Creates a new patient (id 0) or updates the stored one with its current ETag; returns
        /// the patient's legacy id.
        /// </summary>
        internal async Task<int> PutNoah4PatientAsync(Noah4Patient noah4Patient)
        {
            Patient patient;
            // A PatientID of 0 marks a patient that the cloud does not have yet.
            if (noah4Patient.PatientID == 0)
            {
                patient = await ApiClient.PatientsPostCreateAsync(Mapper.Map<CreatePatientRequest>(noah4Patient), null);
                EventOriginCache.InsertOrUpdate(EventOriginsCacheKey.PatientCreated, patient.Guid);
            }
            else
            {
                // The patient is read first only for its ETag (Item1), which the update sends
                // along.
                var eTag = (await ApiClient.PatientsGetByLegacyIdAsync(noah4Patient.PatientID, null)).Item1;
                patient = await ApiClient.PatientsPutUpdateLegacyAsync(noah4Patient.PatientID, Mapper.Map<UpdatePatientLegacyRequest>(noah4Patient), eTag, null);
                EventOriginCache.InsertOrUpdate(EventOriginsCacheKey.PatientUpdated, patient.Guid);
            }
            // RepAnonID serves as the legacy patient id on both paths, and .Value requires the
            // answer to carry it.
            PatientLegacyIdsCache.SetValues(patient.Guid, patient.RepAnonID.Value);
            return patient.RepAnonID.Value;
        }

        internal async Task DeletePatientAsync(int legacyPatientId)
        {
            // The Guid is resolved before the delete. Afterwards the pair goes into the
            // deleted-patients cache and is removed from the legacy-id cache, so the legacy id no
            // longer resolves to a live patient.
            var guid = await PatientLegacyIdsCache.GetGuidByLegacyIdAsync(legacyPatientId, ApiClient);
            await ApiClient.PatientsDeleteByIdAsync(guid, null);
            TransportCache.DeletedPatients.InsertOrUpdate(legacyPatientId, guid);
            PatientLegacyIdsCache.RemoveValuesByLegacyId(legacyPatientId);
            EventOriginCache.InsertOrUpdate(EventOriginsCacheKey.PatientDeleted, guid);
        }

        internal async Task<int> GetPatientIDByPatientNoAsync(string patientNo)
        {
            // Asks for page 0 with size 1 of the filtered patients and checks the number again on
            // the result. For example, "P-100" with no exact match on that page gives 0.
            var page = await ApiClient.PatientsGetPagedFilteredAsync(0, 1, new PatientsFilter { PatientNo = patientNo });
            return page.Data.FirstOrDefault(p => p.PatientNo == patientNo)?.RepAnonID ?? 0;
        }

        internal async Task<int[]> GetPatientIdsByPatientFirstLastNameAsync(string firstName, string lastName)
        {
            // Returns the legacy ids of every patient matching both names, all taken from one page
            // of up to int.MaxValue results.
            var page = await ApiClient.PatientsPostAdvancedSearchPagedAsync(0, int.MaxValue, new AdvancedSearchInput { FirstName = firstName, LastName = lastName }, null);
            return page.Data.Select(p => p.RepAnonID.Value).ToArray();
        }
        #endregion

        #region Sessions
        internal async Task<Noah4Session[]> GetNoah4SessionsForPatientAsync(int legacyPatientId)
        {
            // Every session's Guid pair is cached before mapping, so later lookups of these
            // sessions by legacy id have them.
            var page = await ApiClient.PatientSessionsLegacyGetPagedAsync(legacyPatientId, 0, int.MaxValue);
            foreach (var session in page.Data)
                SessionLegacyIdsCache.SetValues(session.Guid, session.ID.Value);
            return page.Data.Select(Mapper.Map<Noah4Session>).ToArray();
        }

        /// <summary>
        /// Returns the stored session of an existing id, or stores a new session (id 0).
        /// </summary>
        internal async Task<Noah4Session> GetPutNoah4SessionAsync(Noah4Session noah4Session)
        {
            Session session;
            // A non-zero id reads the stored session and leaves it unchanged; the given fields are
            // used only when the session is new.
            if (noah4Session.SessionID != 0)
                session = await ApiClient.PatientSessionsGetByLegacySessionIdOnlyAsync(noah4Session.SessionID);
            else
            {
                // The new session is created under the legacy patient id carried in the given
                // session.
                session = await ApiClient.PatientSessionsLegacyPostCreateAsync(noah4Session.PatientID, Mapper.Map<CreateSessionLegacyRequest>(noah4Session), null);
                EventOriginCache.InsertOrUpdate(EventOriginsCacheKey.SessionCreated, session.Guid);
            }
            // Both paths record the Guid pair before the session is mapped back.
            SessionLegacyIdsCache.SetValues(session.Guid, session.ID.Value);
            return Mapper.Map<Noah4Session>(session);
        }
        #endregion

        #region Actions
        internal async Task<Noah4Action[]> GetNoah4ActionsForSessionAsync(int legacySessionId)
        {
            // Action headers come from the patient cache by legacy session id rather than straight
            // from the API. The mapping leaves PublicData unset, so callers read an action by id
            // to get its data.
            return PatientCache.GetActionMetadataBySessionLegacyId(legacySessionId, ApiClient).Select(Mapper.Map<Noah4Action>).ToArray();
        }

        internal async Task<Noah4Action> GetNoah4ActionFromIDAsync(int legacyActionId)
        {
            // Goes through ConvertToNoah4Action, which is what fills PublicData.
            return ConvertToNoah4Action(await ApiClient.ActionGetByLegacyActionIdAsync(legacyActionId, null));
        }

        /// <summary>
        /// Stores a new action (id 0) or updates the stored one, its data in the API format;
        /// returns the stored action.
        /// </summary>
        internal async Task<Noah4Action> PutNoah4ActionAsync(Noah4Action noah4Action)
        {
            // The data types are loaded before every conversion, so ConvertToAPIFormat always has
            // them.
            PublicDataConverter.LoadDataTypes(this);
            var data = PublicDataConverter.ConvertToAPIFormat(noah4Action.PublicData, noah4Action.ModuleID, noah4Action.DataFmtStd, noah4Action.DataTypeCode, false);
            Noah.Cloud.App.Public.Model.Action action;
            if (noah4Action.ActionID == 0)
            {
                var request = Mapper.Map<CreateActionLegacyRequest>(noah4Action);
                // The mapping ignores Data, so the converted data is set by hand on both the
                // create and the update request.
                request.Data = data;
                action = await ApiClient.ActionsPostCreateLegacyAsync(request, null);
                EventOriginCache.InsertOrUpdate(EventOriginsCacheKey.ActionCreated, action.Guid);
                // A new action changes its session's list of actions, so the cached session is
                // cleared; an update marks only that one action expired.
                PatientCache.ClearSessionForSessionId(action.SessionId);
            }
            else
            {
                var request = Mapper.Map<UpdateActionLegacyRequest>(noah4Action);
                request.Data = data;
                action = await ApiClient.ActionPutUpdateLegacyAsync(noah4Action.ActionID, request, null, null);
                EventOriginCache.InsertOrUpdate(EventOriginsCacheKey.ActionUpdated, action.Guid);
                PatientCache.SetActionExpired((int)action.ID.Value);
            }
            // Both paths record the action's Guid and legacy id, with the id cast to int.
            ActionLegacyIdsCache.SetValues(action.Guid, (int)action.ID.Value);
            return ConvertToNoah4Action(action);
        }

        internal async Task<int[]> GetActionRefsForActionAsync(int legacyActionId)
        {
            // Reads the whole action only for its list of referenced legacy action ids.
            return (await ApiClient.ActionGetByLegacyActionIdAsync(legacyActionId, null)).References.ToArray();
        }

        internal async Task PutActionRefsForActionAsync(int legacyActionId, int[] refActionIds)
        {
            // The stored action is mapped whole into an update request, so only References changes
            // and every other field is sent back as it was read.
            var request = Mapper.Map<UpdateActionLegacyRequest>(await ApiClient.ActionGetByLegacyActionIdAsync(legacyActionId, null));
            request.References = refActionIds.ToList();
            await ApiClient.ActionPutUpdateLegacyAsync(legacyActionId, request, null, null);
            // The cached action is marked expired so its references are read again.
            PatientCache.SetActionExpired(legacyActionId);
        }

        private Noah4Action ConvertToNoah4Action(Noah.Cloud.App.Public.Model.Action action)
        {
            var noah4Action = Mapper.Map<Noah4Action>(action);
            // An action without Data keeps PublicData unset. Otherwise the data is converted back
            // using the action's data type and the data's format standard.
            if (action.Data != null)
                noah4Action.PublicData = PublicDataConverter.ConvertToRequestedFormat(action.Data, action.Data_Type, action.Data.DataFmtStd);
            return noah4Action;
        }
        #endregion

        #region Setups and identifications
        internal async Task<Noah4PatientModuleSetupData[]> GetPatientModuleSetupDataAsync(int legacyPatientId)
        {
            // Setups are read as one page of up to int.MaxValue entries.
            var page = await ApiClient.PatientSetupsLegacyGetPagedAsync(legacyPatientId, 0, int.MaxValue);
            return page.Data.Select(Mapper.Map<Noah4PatientModuleSetupData>).ToArray();
        }

        /// <summary>
        /// Updates the patient's setup of the module, or creates it when there is none.
        /// </summary>
        internal async Task PutPatientModuleSetupDataAsync(Noah4PatientModuleSetupData setupData)
        {
            // The setup bytes are sent as a Base64 string, and the reverse mapping decodes them
            // again.
            var data = ObjectSerializer.ConvertToBase64String(setupData.Data);
            Tuple<string, PatientSetup> stored = null;
            try
            {
                // A 404 leaves stored null, which chooses the create branch below; any other error
                // passes through.
                stored = await ApiClient.PatientSetupsGetByLegacyIdAndModuleIdAsync(setupData.PatientID, setupData.ModuleID);
            }
            catch (Noah.Cloud.App.ApiClient.ApiException ex) when (ex.StatusCode == 404)
            {
            }
            // An update keeps the stored module group and sends the stored ETag (Item1).
            var setup = stored != null
                ? await ApiClient.PatientSetupsPutUpdateLegacyAsync(setupData.PatientID, setupData.ModuleID, new UpdatePatientSetupLegacyRequest { ModuleGroup = stored.Item2.ModuleGroup, Data = data }, stored.Item1, null)
                : await ApiClient.PatientSetupsPostCreateLegacyAsync(setupData.PatientID, new CreatePatientSetupLegacyRequest { ModuleId = setupData.ModuleID, Data = data }, null);
            // The change is noted as an update or a create, matching the branch taken.
            EventOriginCache.InsertOrUpdate(stored != null ? EventOriginsCacheKey.PatientSetupUpdated : EventOriginsCacheKey.PatientSetupCreated, setup.Guid);
        }

        internal async Task<Noah4PatientIdentification[]> GetPatientIdentificationsAsync(int legacyPatientId)
        {
            var page = await ApiClient.PatientIdentificationsLegacyGetPagedAsync(legacyPatientId, 0, int.MaxValue);
            return page.Data.Select(Mapper.Map<Noah4PatientIdentification>).ToArray();
        }

        internal async Task PutPatientIdentificationAsync(Noah4PatientIdentification identification)
        {
            // Identifications are always created under the patient's Guid; nothing here updates an
            // existing one.
            var patientGuid = await PatientLegacyIdsCache.GetGuidByLegacyIdAsync(identification.PatientID, ApiClient);
            await ApiClient.PatientIdentificationsPostCreateAsync(patientGuid, Mapper.Map<CreatePatientIdentificationRequest>(identification), null);
        }
        #endregion

        #region Comments and patient data
        internal async Task<Noah4PatientComment[]> GetPatientCommentsAsync(int legacyPatientId)
        {
            var patientGuid = await PatientLegacyIdsCache.GetGuidByLegacyIdAsync(legacyPatientId, ApiClient);
            var page = await ApiClient.PatientMetadatasGetPagedAsync(patientGuid, 0, int.MaxValue);
            // Comments are the metadata entries in the comments context, ordered oldest first by
            // timestamp.
            return page.Data.Where(m => m.Context == PatientMetadataKeys.Comments.Context).OrderBy(m => m.Timestamp).Select(Mapper.Map<Noah4PatientComment>).ToArray();
        }

        /// <summary>
        /// Each comment is an entry of its own in the comments context.
        /// </summary>
        internal async Task PutPatientCommentAsync(Noah4PatientComment comment)
        {
            // The entry name is a fresh Guid string, so a new comment never replaces an earlier
            // one.
            await PatientMetadatasPostCreateAsync(comment.PatientID, PatientMetadataKeys.Comments.Context, Guid.NewGuid().ToString(), comment.Comment);
        }

        /// <summary>
        /// The private writers keep patient data without a module, so it is read with module 0.
        /// </summary>
        internal async Task<Noah4PatientData> GetPatientDataAsync(Noah4PatientData patientData)
        {
            var patientGuid = await PatientLegacyIdsCache.GetGuidByLegacyIdAsync(patientData.PatientID, ApiClient);
            // Only MetadataValue is copied into the given object, which is then returned with the
            // other fields as the caller set them.
            patientData.Data = (await ApiClient.PatientMetadatasGetByContextAndNameAsync(patientGuid, 0, patientData.Context, patientData.Name)).MetadataValue;
            return patientData;
        }

        internal async Task PutPatientDataAsync(Noah4PatientData patientData)
        {
            await PutPatientMetadataAsync(patientData.PatientID, patientData.Context, patientData.Name, patientData.Data);
        }

        /// <summary>
        /// Updates the patient's metadata entry, or creates it when there is none.
        /// </summary>
        private async Task PutPatientMetadataAsync(int legacyPatientId, string context, string name, string value)
        {
            try
            {
                // An update is tried first. A 404 turns it into a create with the same context,
                // name and value; any other error passes through.
                await PatientMetadatasPutUpdateAsync(legacyPatientId, context, name, value);
            }
            catch (Noah.Cloud.App.ApiClient.Api.ApiException ex) when (ex.ErrorCode == 404)
            {
                await PatientMetadatasPostCreateAsync(legacyPatientId, context, name, value);
            }
        }
        #endregion

        #region Users
        internal async Task<Noah4User> GetUserAsync(int legacyUserId)
        {
            var user = await UsersCache.GetSrcUserByLegacyIdAsync(legacyUserId, Mapper, ApiClient);
            // An unknown legacy id gives null rather than an exception.
            return user == null ? null : Mapper.Map<Noah4User>(user);
        }

        internal async Task<Noah4User[]> GetUsersAsync()
        {
            return (await UsersCache.GetSrcUsersAsync(Mapper, ApiClient)).Select(Mapper.Map<Noah4User>).ToArray();
        }

        /// <summary>
        /// Creates the user when the cloud does not have it yet; its cached entry is expired.
        /// </summary>
        internal async Task PutUserAsync(Noah4User noah4User)
        {
            // The ?? means the create is called only when the cache finds no user with that legacy
            // id. An existing user's fields are never changed by this put.
            var user = await UsersCache.GetSrcUserByLegacyIdAsync(noah4User.UserID, Mapper, ApiClient)
                ?? await ApiClient.UserAccountPostCreateAsync(Mapper.Map<CreateUserAccountRequest>(noah4User), null);
            // The users cache entry for the Guid is marked expired on both paths.
            UsersCache.SetExpired(user.Guid);
        }

        internal async Task<int> GetUserIdFromUserInitialsAsync(string initials)
        {
            // Initials that match no user give 0.
            return (await UsersCache.GetSrcUserByInitialsAsync(initials, Mapper, ApiClient))?.LegacyId ?? 0;
        }
        #endregion

        #region Categories
        internal async Task<Noah4Category[]> GetCategoriesAsync()
        {
            var page = await ApiClient.PatientCategoriesGetPagedAsync(0, int.MaxValue);
            // Only categories with a FieldTech_ID have a legacy id, so only those are recorded.
            // All categories are returned, and the mapping gives the others id 0.
            foreach (var category in page.Data.Where(c => c.FieldTech_ID.HasValue))
                TransportCache.PatientCategoryLegacyIds.SetValues(category.Guid, category.FieldTech_ID.Value);
            return page.Data.Select(Mapper.Map<Noah4Category>).ToArray();
        }

        internal async Task<Noah4Category> GetCategoryByIDAsync(int legacyCategoryId)
        {
            // The legacy id is resolved to a Guid first, so an unknown id fails with the 404 from
            // GetCategoryGuidAsync.
            return Mapper.Map<Noah4Category>((await ApiClient.PatientCategoriesGetByIdAsync(await GetCategoryGuidAsync(legacyCategoryId))).Item2);
        }

        /// <summary>
        /// Creates a new category (id 0) or updates the stored one with its ETag; returns the
        /// category's legacy id.
        /// </summary>
        internal async Task<int> PutCategoryAsync(Noah4Category noah4Category)
        {
            PatientCategory category;
            if (noah4Category.CategoryID == 0)
                category = await ApiClient.PatientCategoriesPostCreateAsync(Mapper.Map<CreatePatientCategoryRequest>(noah4Category), null);
            else
            {
                // Reading the category by Guid yields the ETag (Item1) that the update must send.
                var guid = await GetCategoryGuidAsync(noah4Category.CategoryID);
                var eTag = (await ApiClient.PatientCategoriesGetByIdAsync(guid)).Item1;
                category = await ApiClient.PatientCategoriesPutUpdateAsync(guid, Mapper.Map<UpdatePatientCategoryRequest>(noah4Category), eTag, null);
            }
            // FieldTech_ID is the category's legacy id and must be present on the answer.
            TransportCache.PatientCategoryLegacyIds.SetValues(category.Guid, category.FieldTech_ID.Value);
            return category.FieldTech_ID.Value;
        }

        internal async Task<List<Noah4CategoryReference>> GetCategoryReferencesBypatientIdAsync(int legacyPatientId)
        {
            var patientGuid = await PatientLegacyIdsCache.GetGuidByLegacyIdAsync(legacyPatientId, ApiClient);
            var references = new List<Noah4CategoryReference>();
            // Each membership's category Guid is turned into its legacy id one at a time, each
            // lookup awaited in turn.
            foreach (var membership in (await ApiClient.PatientCategoriesPatientMembershipsGetPagedAsync(patientGuid, 0, int.MaxValue)).Data)
                references.Add(new Noah4CategoryReference
                {
                    CategoryID = await TransportCache.PatientCategoryLegacyIds.GetLegacyIdByGuidAsync(membership.PatientCategoryGuid, ApiClient),
                    PatientID = legacyPatientId
                });
            return references;
        }

        internal async Task PutCategoryReferenceAsync(Noah4CategoryReference reference)
        {
            // The category Guid comes first and the patient Guid second; both are resolved from
            // their legacy ids before the call.
            await ApiClient.PatientCategoriesPatientMemberPutAsync(
                await GetCategoryGuidAsync(reference.CategoryID),
                await PatientLegacyIdsCache.GetGuidByLegacyIdAsync(reference.PatientID, ApiClient), null);
        }

        /// <summary>
        /// The category's Guid; an unknown legacy id is a not-found answer.
        /// </summary>
        private async Task<Guid> GetCategoryGuidAsync(int legacyCategoryId)
        {
            try
            {
                // API errors keep their own type; any other failure of the lookup is rethrown as a
                // 404 with the same message.
                return await TransportCache.PatientCategoryLegacyIds.GetGuidByLegacyIdAsync(legacyCategoryId, ApiClient);
            }
            catch (Exception ex) when (!(ex is Noah.Cloud.App.ApiClient.ApiException))
            {
                throw new NoahDataObjects.NoahHttpException(404, ex.Message);
            }
        }
        #endregion

        #region Back-end-system ids and WSI
        internal async Task<Patient> GetPatientByBackEndSystemPatientIdAsync(string backEndSystemPatientId)
        {
            // Patients are found by the back-end-system id kept under the WSI metadata context and
            // name.
            return await ApiClient.PatientsGetByMetadataAsync(PatientMetadataKeys.WSI.Context, PatientMetadataKeys.WSI.Names.BackEndSystemPatientId, backEndSystemPatientId, null);
        }

        /// <summary>
        /// Stores the patient's back-end-system id; returns the patient's legacy id.
        /// </summary>
        internal async Task<int> UpdatePatientIdBackEndSystemPatientIdAsync(int legacyPatientId, string backEndSystemPatientId)
        {
            // Writes through PutPatientMetadataAsync, so the first call creates the entry and
            // later calls update it.
            await PutPatientMetadataAsync(legacyPatientId, PatientMetadataKeys.WSI.Context, PatientMetadataKeys.WSI.Names.BackEndSystemPatientId, backEndSystemPatientId);
            return legacyPatientId;
        }

        /// <summary>
        /// Moves the patient found by the old back-end-system id to the new one; returns the
        /// patient's legacy id.
        /// </summary>
        internal async Task<int> UpdatePatientIdAsync(string oldBackEndSystemPatientId, string backEndSystemPatientId)
        {
            var patient = await GetPatientByBackEndSystemPatientIdAsync(oldBackEndSystemPatientId);
            // The patient found by the old id gives its RepAnonID as the legacy id, and the new
            // value replaces the old one in the same metadata entry.
            return await UpdatePatientIdBackEndSystemPatientIdAsync(patient.RepAnonID.Value, backEndSystemPatientId);
        }

        internal async Task<Dictionary<int, List<int>>> WSIBesQueryAsync(DateTime? startDate, DateTime? endDate, int[] dataTypeCodes, string[] backendSystemPatientIds)
        {
            // Null arrays become empty lists, so the request always carries lists, while null
            // dates pass through as null. For example, dataTypeCodes null and ids {"BES-7"} send
            // an empty code list and one id.
            var response = await ApiClient.WsiPostBesQueryRequestAsync(new BesQueryRequest
            {
                StartDate = startDate,
                EndDate = endDate,
                DataTypeCodes = dataTypeCodes?.ToList() ?? new List<int>(),
                BackendSystemPatientIds = backendSystemPatientIds?.ToList() ?? new List<string>()
            }, null);
            // The results map each legacy patient id to the list of its matching action ids.
            return response.Results;
        }

        internal async Task<bool> IsAutoNumberingEnabledAsync()
        {
            // Reads the tenant preference under module 0. Only a value that parses as true turns
            // numbering on, so "True" gives true and "yes" or an empty value gives false.
            var metadata = await ApiClient.MetadataGetByContextAndNameAsync(0, TenantMetadataKeys.Preferences.Context, TenantMetadataKeys.Preferences.Names.AutoPatientNumbering);
            return bool.TryParse(metadata.Item2.MetadataValue, out var enabled) && enabled;
        }
        #endregion

        #region Logs and events
        internal async Task HIPAALogAddRecAsync(NoahDataObjects.HIPAALogRec record)
        {
            // The HIPAA record's user, patient, description and timestamp are copied field by
            // field into the activity log request.
            await ApiClient.ActivityLogsPostCreateAsync(new CreateActivityLogRequest { UserId = record.UserID, PatientId = record.PatientID, Description = record.Description, Timestamp = record.Timestamp }, null);
        }

        internal async Task InformNoahCloudOnChangeInBackendSystemAsync(int inboxId, Noah4Patient noah4Patient, List<Noah4Action> actions, byte[] data)
        {
            // Only the action ids are sent. The data bytes are turned into XML, and that XML is
            // sent as a string.
            await ApiClient.ExternalNoahClientEventPostCreateAsync(new ExternalNoahClientEventRequest
            {
                InboxId = inboxId,
                PatientId = noah4Patient.PatientID,
                ActionIds = actions.Select(a => a.ActionID).ToList(),
                Data = ObjectSerializer.ConvertBytesToXML(data).ToString()
            }, null);
        }

        internal async Task FireGPDPEventAsync(PRIVEVEX.Noah.NoahDataInterfaces.DatabaseNotification notification)
        {
            // The notification's event type, patient id and data are passed on unchanged.
            await ApiClient.ExternalEventPostCreateAsync(new ExternalEventRequest { EventType = notification.EventType, PatientId = notification.PatientID, Data = notification.Data }, null);
        }
        #endregion
    }
}
