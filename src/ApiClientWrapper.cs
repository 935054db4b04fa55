/*
 * Wraps two cloud API clients, one for the main app API and one for the tools API, so that each
 * public call that reaches the API runs through ExecuteWithLoggingAsync. That helper times the
 * call, logs the passed method's name, the JSON request, a legacy id and a key at debug level, and
 * logs then rethrows any failure. Lookups whose client answers with a tuple of entity tag and
 * entity go through ExecuteWithTagsAsync, which logs the tag as well. The constructors build both
 * clients on one HttpClientHandler, set the tenant and start a background version log; the
 * secret-based constructor then blocks while loading the current user's account and role. Two
 * legacy lookups turn a specific 404 into a synthetic action or preview, whose data type comes
 * from reading the local action file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using log4net;
using Newtonsoft.Json;

using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.AdvancedSearch;
using Noah.Cloud.App.Tools.ApiClient;
using Noah.Cloud.Common.Public.Model;
using NoahDatabaseCoreCloud.Helpers;

using static NoahDatabaseCoreCloud.NoahHelper;

namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// Wrapper class for injecting additional logging into api client methods.
    /// </summary>
    internal partial class ApiClientWrapper
    {
        #region Fields
        /// <summary>
        /// Main app API client, built with the caller's useAuthentication flag; the version lookup,
        /// the current-user load and most wrapper methods go through it.
        /// </summary>
        private NoahCloudAppApiClient client;
        /// <summary>
        /// Tools API client; both constructors build it with useAuthentication set to false, but
        /// with the same handler, token endpoint, client id, secret or refresh token and scopes as
        /// client. Paged user, session, setup, identification and action lookups, user creation and
        /// the external client event go through it.
        /// </summary>
        private NoahCloudAppToolsApiClient toolsClient;

        /// <summary>
        /// GetDataFmtFromFile compares the start of an action file's text with this value and
        /// reports format 99 on a match. The field is static and not readonly, so it is shared by
        /// every instance.
        /// </summary>
        private static string AudFileFmtName = "___[NOAH_AUD]___"; // this is a keyword. It may start with ___[ (three underscores, square bracket) and must end with ]___ (square bracket, three underscores)
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiClientWrapper"/> class.
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        /// <param name="tokenEndpointUrl">The token endpoint URL.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="extraClientScopes">The extra client scopes.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApiClientWrapper(string baseUrl, bool useAuthentication, string tokenEndpointUrl, string clientId, string clientSecret, string extraClientScopes, Guid tenantId)
        {
            //https://github.com/dotnet/corefx/issues/35451 - explains the behaviour of this setting
            var handler = new HttpClientHandler
            {
                MaxConnectionsPerServer = 100
            };

            // Scopes are separated by single spaces: "a b" gives two scopes and an empty string
            // gives one empty entry; a null value throws here, before either client exists.
            var extraScopes = extraClientScopes.Split(' ');

            // start asynchronous thread which runs until app shutdown. Schedules a refresh of the token when it has less than 10% of its lifetime left.
            AccessTokenCache.StartThreadLoop();

            // Both clients are handed the same handler instance, and they share the base URL,
            // token endpoint and scopes.
            client = new NoahCloudAppApiClient(baseUrl, useAuthentication, tokenEndpointUrl, clientId, clientSecret, extraScopes, handler);
            toolsClient = new NoahCloudAppToolsApiClient(baseUrl, false, tokenEndpointUrl, clientId, clientSecret, extraScopes, handler);

            // Both clients get the same tenant id, and it is set before the version lookup and the
            // current-user load below make their first calls.
            client.SetTenantId(tenantId);
            toolsClient.SetTenantId(tenantId);

            // The version lookup is started on its own task and not awaited, so the constructor
            // neither waits for it nor sees its errors.
            LogVersionInfoAsync();

            // Blocks the constructor until the current user's account and role have been fetched,
            // or until the attempt has failed and been logged; a failure does not stop
            // construction.
            ReadUserRolesForCurrentUserFromCloudAPI();
        }

        /// <summary>
        /// Constructor for integration - uses refresh token
        /// </summary>
        /// <param name="baseUrl">The base URL.</param>
        /// <param name="tokenEndpointUrl">The token endpoint URL.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="extraClientScopes">The extra client scopes.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApiClientWrapper(string baseUrl, string tokenEndpointUrl, string clientId, string extraClientScopes, string refreshToken, Guid tenantId)
        {
            //https://github.com/dotnet/corefx/issues/35451 - explains the behaviour of this setting
            var handler = new HttpClientHandler
            {
                MaxConnectionsPerServer = 100
            };

            // Authentication is fixed on for the main client in this constructor, while the tools
            // client is still built with it off.
            bool useAuthentication = true;
            var extraScopes = extraClientScopes.Split(' ');

            // start asynchronous thread which runs until app shutdown. Schedules a refresh of the token when it has less than 10% of its lifetime left.
            AccessTokenCache.StartThreadLoop();

            client = new NoahCloudAppApiClient(baseUrl, useAuthentication, tokenEndpointUrl, clientId, refreshToken, extraScopes, handler); // CAUTION ClientSecret parameter is the RefreshToken here !!!
            toolsClient = new NoahCloudAppToolsApiClient(baseUrl, false, tokenEndpointUrl, clientId, refreshToken, extraScopes, handler); // CAUTION ClientSecret parameter is the RefreshToken here !!!

            client.SetTenantId(tenantId);
            toolsClient.SetTenantId(tenantId);

            // Unlike the other constructor, this one does not call
            // ReadUserRolesForCurrentUserFromCloudAPI, so it does not fill CurrentUserAccount or
            // CurrentUserRole.
            LogVersionInfoAsync();
        }

        /// <summary>
        /// Starts a task that fetches the API's version info and logs it beside this assembly's
        /// version. The task's body is an async lambda, so Start returns at once and nothing awaits
        /// the work after the first await; every failure ends in the catch below and is only
        /// logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogVersionInfoAsync()
        {
            new Task(async () =>
            {
                try
                {
                    var infos = await client.GetVersionInfoAsync();
                    
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    
                    // With assembly version 5.2 and an API answer of 1.4.0 with PreRelease "beta"
                    // and BuildMetaData "b7", this logs "WSR Ver.:5.2, API Ver.:1.4.0.-beta+b7,
                    // Environment:" followed by the environment name; with both suffixes empty the
                    // API part reads "1.4.0.". PreRelease is tested with IsNullOrWhiteSpace and
                    // BuildMetaData with IsNullOrEmpty, so whitespace-only build metadata is still
                    // appended.
                    log.Debug($"WSR Ver.:{version.Major}.{version.Minor}, API Ver.:{infos.Major}.{infos.Minor}.{infos.Patch}.{(string.IsNullOrWhiteSpace(infos.PreRelease) ? "" : @"-" + infos.PreRelease)}{(string.IsNullOrEmpty(infos.BuildMetaData) ? "" : @"+" + infos.BuildMetaData)}, Environment:{infos.EnvironmentName}");
                }
                catch (Exception ex)
                {
                    // Any failure, whether a network error or a null answer that makes reading
                    // infos.Major throw, ends here and is only logged.
                    log.Error($"Failed to get version info! - {ex.GetType()}, {ex.GetCombinedMessages()}", ex);
                }
            }).Start();
        }
        #endregion Constructors

        #region External Noah Client Events
        /// <summary>
        /// Create an event for a external NOAH client
        /// </summary>
        /// <param name="request"></param>
        /// <param name="x_Correlation_ID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ExternalNoahClientEventPostCreateAsync(Noah.Cloud.App.Tools.Public.Model.ExternalNoahClientEventRequest request, string x_Correlation_ID)

        {
            // Sent through the tools client; the whole request object is serialized into the debug
            // log line.
            await ExecuteWithLoggingAsync(async () =>
            {
                await toolsClient.ExternalNoahClientEventsPostCreateAsync(request, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request);
        }

        /// <summary>
        /// Create an event
        /// </summary>
        /// <param name="request"></param>
        /// <param name="x_Correlation_ID"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ExternalEventPostCreateAsync(ExternalEventRequest request, string x_Correlation_ID)

        {
            // Same pattern as the method above, but on the main client and with its own request
            // type.
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.ExternalEventsPostCreateAsync(request, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request);
        }
        #endregion External Noah Client Events

        #region Patients
        /// <summary>
        /// Return this patient with this legacy id
        /// </summary>
        /// <param name="legacyPatientId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Tuple<string, Patient>> PatientsGetByLegacyIdAsync(int legacyPatientId, IEnumerable<Noah.Cloud.App.Public.Model.PatientFieldGroup> excludeFields)

        {
            // Goes through ExecuteWithTagsAsync because the client answers with a tuple whose
            // first item is a string, which is logged as the ETag; the request slot is null and
            // the legacy patient id fills the legacy-id slot.
            return await ExecuteWithTagsAsync(() =>
            {
                return client.PatientsGetByLegacyIdAsync(legacyPatientId, excludeFields);
            }, MethodBase.GetCurrentMethod(), null, legacyPatientId);
        }

        /// <summary>
        /// Return Patient object from cloud for this patient id
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Tuple<string, Patient>> PatientsGetByIdAsync(Guid patientId, IEnumerable<Noah.Cloud.App.Public.Model.PatientFieldGroup> excludeFields)
        {
            // The patient Guid is logged in the legacy-id slot; excludeFields is passed on but not
            // logged.
            return await ExecuteWithTagsAsync(() =>
            {
                return client.PatientsGetByIdAsync(patientId, excludeFields);
            }, MethodBase.GetCurrentMethod(), null, patientId);
        }

        /// <summary>
        /// Classifies the local action file of a legacy action id by its first characters: 99 when
        /// the text starts with AudFileFmtName, 0 when it starts with "[" and contains "DataFmt=",
        /// null when the file is missing or matches neither. For example, a file starting
        /// "[Header]" that holds a line "DataFmt=3" yields 0; the 3 is not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int? GetDataFmtFromFile(int legacyActionId)
        {
            // get action file and check if this is a valid file
            var ActionFile = NoahCommonCS.NoahCommon.GetActionFileName(legacyActionId);

            // check if action file exists
            if (File.Exists(@ActionFile))
            {
                // The whole file is read as text before the prefix checks; a read error is not
                // caught here and propagates to the lookup that called this method.
                string ActionFileContent = File.ReadAllText(@ActionFile);
                // AudFileFmtName starts with underscores, so text matching it can never also start
                // with "[", and the order of the two checks does not change the result.
                if (ActionFileContent.StartsWith(AudFileFmtName))
                {
                    // NOAH 4 ausdruecken in dieser Datei
                    log.Debug($@"File {ActionFile} seems to be a NOAH 4 audiogram file.");
                    return 99; // Format of information expression file
                }
                else if (ActionFileContent.StartsWith("[") && ActionFileContent.Contains("DataFmt="))
                {
                    // NOAH 5 ausdruecken in dieser Datei
                    log.Debug($@"File {ActionFile} seems to be a NOAH 5 Insensi file.");
                    return 0; // MLD optimized (SceneId and differences)
                }
                else
                {
                    log.Debug($@"No NOAH 4 or 5 legacy file {ActionFile} found.");
                }
            }
            else
            {
                log.Debug($@"No ActionFile {ActionFile} for action with id {legacyActionId} existing.");
            }

            // Null makes both legacy lookups fall back to their unknown-type placeholder instead
            // of a synthetic record.
            return null;
        }

        /// <summary>
        /// Get the action for an actionid from
        /// </summary>
        /// <param name="legacyActionId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.Action> ActionGetByLegacyActionIdAsync(int legacyActionId, IEnumerable<Noah.Cloud.App.Public.Model.ActionFieldGroup> excludeFields)
        {
            // Only a 404 whose lower-cased response body mentions actioncontentrequestresult is
            // turned into a result; any other API error is rethrown and, like every failure,
            // logged by ExecuteWithLoggingAsync. A returned fallback action counts as a success
            // and gets a debug line, not an error line.
            return await ExecuteWithLoggingAsync(async () =>
            {
                try
                {
                    return await client.ActionsGetByLegacyActionIdAsync(legacyActionId, excludeFields);
                } 
                catch (Noah.Cloud.App.ApiClient.ApiException apiEx)
                {
                    // The body is lower-cased so the match ignores case; an exception that is not
                    // an ApiException, such as a timeout, skips this catch and propagates through
                    // the logging wrapper.
                    if (apiEx.StatusCode == 404 /* is unknown */ && apiEx.Response.ToLower().Contains("actioncontentrequestresult"))
                    {
                        // Falls back to the local action file: a result of 99 or 0 builds the
                        // synthetic action below, null gives the placeholder with Data_Type 101
                        // and Type 99.
                        var DataFmt = GetDataFmtFromFile(legacyActionId);
                        if (DataFmt != null)
                        {
                            // Data type is known
                            var action = new Noah.Cloud.App.Public.Model.Action();
                            
                            // Every field of the synthetic action is fixed except Data_Type, which
                            // comes from the file; a file classified as 0 and one classified as 99
                            // get the same Created_With text.
                            action.Created_By = 0;
                            action.Created_With = "NOAH 4";
                            action.Data_Type = (int)DataFmt;
                            action.Encoding = "UTF-8";
                            action.Module_Id = 1;
                            action.Module_Group = 0;
                            action.State = 1;
                            action.Type = 1;
                            action.Updated_By = 0;

                            // Fields not set above keep the defaults of the model type.
                            return action;
                        }

                        // action not found or not available
                        return new Noah.Cloud.App.Public.Model.Action
                        {
                            Created_By = 0,
                            Created_With = "",
                            Data_Type = 101, // type is unknown
                            Module_Group = 0,
                            Type = 99
                        };
                    }
                    else
                    {
                        // Rethrown as it is, so the stack trace keeps where the client failed.
                        throw;
                    }
                }
            }, MethodBase.GetCurrentMethod(), null, legacyActionId);
        }
       
        /// <summary>
        /// Returns the infos for the user account of the current noah user from the cloud api
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<UserAccount> UserAccountsGetSelfAsync()

        {
            // Fetches the account the client is authenticated as;
            // ReadUserRolesForCurrentUserFromCloudAPI fills CurrentUserAccount through this
            // method, so that load is logged like any other call.
            return await ExecuteWithLoggingAsync(async() =>
            {
                return await client.UserAccountsGetSelfAsync();
            }, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Get a whole page of user accounts
        /// </summary>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfCompleteUserAccount> CompleteUserAccountsGetPagedAsync(int skip, int take)
        {
            // Tools client; skip and take are logged as one tuple, for example
            // {"Item1":40,"Item2":20} when GetUsersAsync asks for page 3 of size 20.
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.CompleteUserAccountsGetPagedAsync(skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int>(skip, take));
        }

        /// <summary>
        /// Get a paged collection of patient setups
        /// </summary>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.ApiClient.PagedCollectionOfPatientSetup> PatientSetupsByModuleGroupGetPagedAsync(int moduleGroup, int skip, int take)
        {
            // Returns the main client's paged setup type, which is a different type from the tools
            // client's PagedCollectionOfPatientSetup returned by the next method; module group,
            // skip and take are logged as one tuple.
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientSetupsGetPagedByModuleGroupAsync(moduleGroup, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int>(moduleGroup, skip, take));


        }

        /// <summary>
        /// Tools client, routed through ExecuteWithTagsAsync; an ETag line is written only if the
        /// paged result implements ITuple.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfPatientSetup> PatientSetupsByLegacyIdAndModuleGroupGetPagedAsync(int legacyPatientId, int moduleGroup, int skip, int take)
        {
            return await ExecuteWithTagsAsync(() =>
            {
                return toolsClient.PatientSetupsByLegacyIdAndModuleGroupGetPagedAsync(legacyPatientId, moduleGroup, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int>(moduleGroup, skip, take), legacyPatientId);
        }

        /// <summary>
        /// The first item of the returned tuple is logged as the ETag; the module id is passed on
        /// but not logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Tuple<string, Noah.Cloud.App.Public.Model.PatientSetup>> PatientSetupsGetByLegacyIdAndModuleIdAsync(int legacyId, int moduleId)
        {
            return await ExecuteWithTagsAsync(() =>
            {
                return client.PatientSetupsGetByLegacyIdAndModuleIdAsync(legacyId, moduleId);
            }, MethodBase.GetCurrentMethod(), null, legacyId);


        }

        /// <summary>
        /// The create request and the legacy patient id are logged; the correlation id is passed on
        /// only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.PatientSetup> PatientSetupsPostCreateLegacyAsync(int legacyPatientId, Noah.Cloud.App.Public.Model.CreatePatientSetupLegacyRequest request, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientSetupsPostCreateLegacyAsync(legacyPatientId, request, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request, legacyPatientId);
        }

        /// <summary>
        /// The etag and correlation id are passed to the client unlogged; the update request and
        /// legacy patient id are logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.PatientSetup> PatientSetupsPutUpdateLegacyAsync(int legacyPatientId, int moduleId, Noah.Cloud.App.Public.Model.UpdatePatientSetupLegacyRequest request, string etag, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientSetupsPutUpdateLegacyAsync(legacyPatientId, moduleId, request, etag, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request, legacyPatientId);
        }

        /// <summary>
        /// Returns null instead of throwing when the API exception's message contains "404".
        /// Because ExecuteWithTagsAsync logs before rethrowing, such a 404 still appears as an
        /// error line before it is turned into null; other API errors and non-API exceptions
        /// propagate to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Tuple<string, Noah.Cloud.App.Public.Model.UserMetadata>> UserMetadatasLegacyGetByContextAndNameAsync(int legacyId, int moduleId, string context, string name)
        {
            try
            {
                return await ExecuteWithTagsAsync(() =>
                {

                    return client.UserMetadatasLegacyGetByContextAndNameAsync(legacyId, moduleId, context, name);
                }, MethodBase.GetCurrentMethod(), null, legacyId);
            }
            catch (Noah.Cloud.App.ApiClient.ApiException e)
            {
                // The test looks at the exception's message text, not at its StatusCode property.
                if (e.Message.Contains("404"))
                {
                    return null;
                }
                else throw;
            };
        }

        /// <summary>
        /// The request slot and the legacy id and key are all empty in the log line, so only the
        /// method name and timing identify the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task UserMetadataDeleteByIdAsync(Guid userId, Guid id, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.UserMetadataDeleteByIdAsync(userId, id, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Only the request's LegacyId is logged, not the request; data.LegacyId is read while the
        /// arguments are built, so a null data throws before the call starts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.UserMetadata> UserMetadataPostCreateAsync(Guid userId, Noah.Cloud.App.Public.Model.CreateUserMetadataRequest data, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.UserMetadataPostCreateAsync(userId, data, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null, data.LegacyId);
        }

        /// <summary>
        /// Logs both the update request and its LegacyId; the eTag is passed on only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.UserMetadata> UserMetadataPutUpdateAsync(Guid userId, Guid id, Noah.Cloud.App.Public.Model.UpdateUserMetadataRequest data, string eTag, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.UserMetadataPutUpdateAsync(userId, id, data, eTag, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), data, data.LegacyId);
        }

        /// <summary>
        /// Looks a session up by its legacy id alone and logs that id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Session> PatientSessionsGetByLegacySessionIdOnlyAsync(int legacySessionId)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientSessionsGetByLegacySessionIdOnlyAsync(legacySessionId);
            }, MethodBase.GetCurrentMethod(), null, legacySessionId);
        }

        /// <summary>
        /// The query request is serialized into the log; as with every wrapped call, the response
        /// is not logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<BesQueryReponse> WsiPostBesQueryRequestAsync(BesQueryRequest data, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.WsiPostBesQueryRequestAsync(data, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), data);
        }

        /// <summary>
        /// Tools client; the legacy patient id appears twice in the log line, inside the tuple and
        /// in the legacy-id slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfSession> PatientSessionsLegacyGetPagedAsync(int legacyPatientId, int skip, int take)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.PatientSessionsLegacyGetPagedAsync(legacyPatientId, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int>(legacyPatientId, skip, take), legacyPatientId);
        }


        /// <summary>
        /// Only the create request is logged; legacyPatientId is passed to the client but not
        /// written to the log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Session> PatientSessionsLegacyPostCreateAsync(int legacyPatientId, Noah.Cloud.App.Public.Model.CreateSessionLegacyRequest createSession, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientSessionsLegacyPostCreateAsync(legacyPatientId, createSession, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), createSession);
        }

        /// <summary>
        /// Tools client; the legacy session id is logged, while skip and take are not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction> ActionsForSessionByLegacySessionIdGetPagedAsync(int legacysessionId, int skip, int take)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.ActionsForSessionByLegacySessionIdGetPagedAsync(legacysessionId, skip, take);
            }, MethodBase.GetCurrentMethod(), null, legacysessionId);
        }

        /// <summary>
        /// Mirrors ActionGetByLegacyActionIdAsync for previews: a 404 whose lower-cased body
        /// contains actionpreview becomes a synthetic preview when the local action file is
        /// recognised, or a placeholder with Data_Type 101 otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.ActionPreview> ActionPreviewGetByLegacyIdAsync(int legacyactionId)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                try
                {
                    return await client.ActionPreviewGetByLegacyIdAsync(legacyactionId);
                }
                catch (Noah.Cloud.App.ApiClient.ApiException apiEx)
                {
                    if (apiEx.StatusCode == 404 /* is unknown */ && apiEx.Response.ToLower().Contains("actionpreview"))
                    {
                        var DataFmt = GetDataFmtFromFile(legacyactionId);

                        if (DataFmt != null)
                        {
                            // Only creator, created-with text and data type are set; for example,
                            // a file starting with AudFileFmtName gives Data_Type 99.
                            var actionPreview = new Noah.Cloud.App.Public.Model.ActionPreview();
                            actionPreview.Created_By = 0;
                            actionPreview.Created_With = "NOAH 4";
                            actionPreview.Data_Type = (int)DataFmt;

                            return actionPreview;
                        }

                        // action preview NOT found
                        return new Noah.Cloud.App.Public.Model.ActionPreview
                        {
                            Created_By = 0,
                            Created_With = "",
                            Data_Type = 101 // type is unknown
                        };
                    }
                    else
                    {
                        // Rethrown unchanged, so ExecuteWithLoggingAsync logs the original
                        // exception and the caller receives it with its stack trace.
                        throw;
                    }
                }
            }, MethodBase.GetCurrentMethod(), null, legacyactionId);
        }

        /// <summary>
        /// Deletes the preview by legacy action id, which is logged; the correlation id is passed
        /// on only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ActionPreviewDeleteByLegacyIdAsync(int legacyactionId, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.ActionPreviewDeleteByLegacyIdAsync(legacyactionId, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null, legacyactionId);
        }

        /// <summary>
        /// The legacy action id for the log is read from the request while the arguments are built,
        /// so a null request throws before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.Action> ActionsPostCreateLegacyAsync(Noah.Cloud.App.Public.Model.CreateActionLegacyRequest request, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionsPostCreateLegacyAsync(request, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request, request.Legacy_Action_Id);
        }

        /// <summary>
        /// Creates a preview for the action Guid; only the preview request is logged, not the Guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.ActionPreview> ActionPreviewPostCreateAsync(Guid actionId, CreatePreviewRequest createActionPreview, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionPreviewPostCreateAsync(actionId, createActionPreview, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), createActionPreview);
        }

        /// <summary>
        /// The update request and legacy action id are logged; eTag and correlation id go to the
        /// client only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.Action> ActionPutUpdateLegacyAsync(int legacyActionId, UpdateActionLegacyRequest request, string eTag, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionPutUpdateLegacyAsync(legacyActionId, request, eTag, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request, legacyActionId);
        }

        /// <summary>
        /// Same logging as the action update above, for the preview request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Public.Model.ActionPreview> ActionPreviewPutUpdateLegacyAsync(int legacyactionId, UpdatePreviewLegacyRequest updateActionPreview, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionPreviewPutUpdateLegacyAsync(legacyactionId, updateActionPreview, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), updateActionPreview, legacyactionId);
        }

        /// <summary>
        /// None of the arguments are logged, so a failure's error line names only the method, the
        /// elapsed time and the exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task PatientSetupsDeleteByLegacyIdAndModuleIdAsync(int legacyPatientId, int moduleId, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.PatientSetupsDeleteByLegacyIdAndModuleIdAsync(legacyPatientId, moduleId, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }

        /// <summary>
        /// As with the setup delete above, the legacy session id is not logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task PatientSessionsDeleteByLegacyIdAsync(int legacySessionId, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.PatientSessionsDeleteByLegacyIdAsync(legacySessionId, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }

        /// <summary>
        /// The legacy action id is not logged either.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ActionDeleteByLegacyIdAsync(int legacyActionId, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.ActionDeleteByLegacyIdAsync(legacyActionId, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }

        /// <summary>
        /// Module id, skip and take are logged together as one tuple.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.ApiClient.PagedCollectionOfAction> ActionsForModuleGetPagedAsync(int moduleId, int skip, int take)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionsForModuleGetPagedAsync(moduleId, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int>(moduleId, skip, take));
        }

        /// <summary>
        /// Get a Metadata object based on context and name.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="name"></param>
        /// <returns>key, Metadata object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Tuple<string, Metadata>> MetadataGetByContextAndNameAsync(int moduleId, string context, string name)
        {
            // The client answers with a key-and-metadata tuple, but this goes straight through
            // ExecuteWithLoggingAsync, so unlike the tuple lookups above its key is not logged.
            return await ExecuteWithLoggingAsync(() =>
            {
                return client.MetadataGetByContextAndNameAsync(moduleId, context, name);
            }, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// The update request is logged; the metadata Guid and the eTag are passed to the client
        /// only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Metadata> MetadataPutUpdateAsync(Guid id, UpdateMetadataRequest data, string eTag, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.MetadataPutUpdateAsync(id, data, eTag, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), data);
        }

        /// <summary>
        /// The create request is logged in full.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Metadata> MetadataPostCreateAsync(CreateMetadataRequest data, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.MetadataPostCreateAsync(data, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), data);
        }

        /// <summary>
        /// Only the method name and timing are logged; the Guid is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task MetadataDeleteByIdAsync(Guid id, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.MetadataDeleteByIdAsync(id, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.ApiClient.PagedCollectionOfActionPreviewInfo> ActionPreviewInfosGetPagedAsync(IEnumerable<int> legacyIds, int skip, int take)
        {
            // An empty id list returns an empty page for the same skip and take without calling
            // the API. A null list makes the comparison yield null rather than false, so null
            // still goes to the client.
            if (legacyIds?.Any() == false)
            {
                return new Noah.Cloud.App.ApiClient.PagedCollectionOfActionPreviewInfo
                {
                    Page = new ReadModel.Page(skip, take)
                };
            }

            // The legacy ids themselves are not logged, only skip and take.
            return await ExecuteWithLoggingAsync(() =>
            {
                return client.ActionPreviewInfosGetPagedAsync(legacyIds, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int>(skip, take));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.ApiClient.PagedCollectionOfUnBoundAction> UnBoundActionsGetPagedAsync(int skip, int take)
        {
            // Skip and take are logged as a tuple.
            return await ExecuteWithLoggingAsync(() =>
            {
                return client.UnBoundActionsGetPagedAsync(skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int>(skip, take));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<UnBoundAction> UnBoundActionGetByLegacyIdOnlyAsync(int legacyUnBoundActionId)
        {
            // The legacy unbound action id is passed on but not logged.
            return await ExecuteWithLoggingAsync(() =>
            {
                return client.UnBoundActionGetByLegacyIdOnlyAsync(legacyUnBoundActionId);
            }, MethodBase.GetCurrentMethod(), null);
        }


        /// <summary>
        /// Nothing identifying the deleted entry is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task UnBoundActionsDeleteByLegacyIdAsync(int legacyUnBoundActionId, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.UnBoundActionsDeleteByLegacyIdAsync(legacyUnBoundActionId, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }


        /// <summary>
        /// The create request is logged in full.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<UnBoundAction> UnBoundActionsPostCreateLegacyAsync(CreateUnBoundActionLegacyRequest request, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.UnBoundActionsPostCreateLegacyAsync(request, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request);
        }


        /// <summary>
        /// The update request and the legacy unbound action id are logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<UnBoundAction> UnBoundActionPutUpdateLegacyAsync(int legacyUnboundActionId, UpdateUnBoundActionLegacyRequest request, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.UnBoundActionPutUpdateLegacyAsync(legacyUnboundActionId, request, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request, legacyUnboundActionId);
        }

        /// <summary>
        /// Deletes one identification for a patient and manufacturer code; none of those values
        /// reach the log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task PatientIdentificationsDeleteByLegacyIdAndManufacturerCodeAsync(int legacyPatientId, int manufacturerCode, string identification, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.PatientIdentificationsDeleteByLegacyIdAndManufacturerCodeAsync(legacyPatientId, manufacturerCode, identification, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }

        /// <summary>
        /// All four inputs are logged as one tuple, including the identification string that is
        /// searched for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfPatient> PatientsGetListByManufacturerCodeAndIdentificationAsync(int manufacturerCode, string identification, int skip, int take)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientsGetListByManufacturerCodeAndIdentificationAsync(manufacturerCode, identification, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, string, int, int>(manufacturerCode, identification, skip, take));
        }

        /// <summary>
        /// Only the identification request is logged; the patient Guid is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PatientIdentification> PatientIdentificationsPostCreateAsync(Guid patientId, CreatePatientIdentificationRequest data, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientIdentificationsPostCreateAsync(patientId, data, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), data);
        }
        #endregion Patients

        #region Manufacturers
        /// <summary>
        /// The legacy-id slot is filled with 0 and the code goes into the key slot as text, so code
        /// 12 logs "legacy id 0, key 12".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Manufacturer> ManufacturersGetByCodeAsync(int code)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ManufacturersGetByCodeAsync(code);
            }, MethodBase.GetCurrentMethod(), null, 0, code.ToString());
        }


        /// <summary>
        /// The manufacturer Guid's text is logged as the key, with 0 as the legacy id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Manufacturer> ManufacturersGetByIdAsync(Guid manufacturerGuid)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ManufacturersGetByIdAsync(manufacturerGuid);
            }, MethodBase.GetCurrentMethod(), null, 0, manufacturerGuid.ToString());
        }
        #endregion Manufacturers

        #region UserAccounts
        /// <summary>
        /// Tools client; the whole create-user request is serialized into the debug log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Tools.Public.Model.CompleteUserAccount> UserAccountPostCreateAsync(Noah.Cloud.App.Tools.Public.Model.CreateUserAccountRequest createUser, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.UserAccountPostCreateAsync(createUser, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), createUser);
        }
        #endregion UserAccounts

        #region UserRoles
        /// <summary>
        /// The role's numeric enum value is logged as the key, with 0 as the legacy id;
        /// ReadUserRolesForCurrentUserFromCloudAPI fills CurrentUserRole through this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<UserRole> UserRoleGetByNoahRoleIdAsync(NoahRoleId noahRoleId)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.UserRoleGetByNoahRoleIdAsync(noahRoleId);
            }, MethodBase.GetCurrentMethod(), null, 0, (int)noahRoleId);
        }


        /// <summary>
        /// Forwards to the client's UserRoleGetByLegacyIdAsync and logs the legacy user account id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<UserRole> UserUserRoleGetByLegacyIdAsync(int legacyUserAccountId)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.UserRoleGetByLegacyIdAsync(legacyUserAccountId);
            }, MethodBase.GetCurrentMethod(), null, legacyUserAccountId);
        }
        #endregion UserRoles

        #region Patients
        /// <summary>
        /// The cancellation token reaches the client but not the logging wrapper, so a cancelled
        /// search surfaces as an exception that is logged as an error and rethrown like any other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfPatient> PatientsPostAdvancedSearchPagedAsync(int skip, int take, AdvancedSearchInput body, string x_Correlation_ID, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientsPostAdvancedSearchPagedAsync(skip, take, body, x_Correlation_ID, cancellationToken);
            }, MethodBase.GetCurrentMethod(), body);
        }

        /// <summary>
        /// The create request is logged in full.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Patient> PatientsPostCreateAsync(CreatePatientRequest createPatient, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientsPostCreateAsync(createPatient, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), createPatient);
        }
        

        /// <summary>
        /// The update request and legacy patient id are logged; eTag and correlation id are passed
        /// on only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Patient> PatientsPutUpdateLegacyAsync(int legacyPatientId, UpdatePatientLegacyRequest request, string eTag, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientsPutUpdateLegacyAsync(legacyPatientId, request, eTag, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request, legacyPatientId);
        }


        /// <summary>
        /// The update request is logged; the patient Guid and Etag are not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Patient> PatientsPutUpdateAsync(Guid patientId, UpdatePatientRequest request, string Etag, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientsPutUpdateAsync(patientId, request, Etag, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), request);
        }


        /// <summary>
        /// The patient Guid is not logged; only method name and timing appear.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task PatientsDeleteByIdAsync(Guid patientId, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.PatientsDeleteByIdAsync(patientId, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }

        /// <summary>
        /// dataTypes is copied to a list for the log while the arguments are built, so a null
        /// dataTypes throws ArgumentNullException before any request. The logged tuple is ordered
        /// skip, take, legacy patient id, data types, which differs from the parameter order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfAction> ActionsForLegacyPatientAndDataTypesGetPagedAsync(int legacyPatientId, int skip, int take, IEnumerable<int> dataTypes)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.ActionsForLegacyPatientAndDataTypesGetPagedAsync(legacyPatientId, skip, take, dataTypes);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int, List<int>>(skip, take, legacyPatientId, dataTypes.ToList()));
        }

        #endregion Patients

        #region Actions
        /// <summary>
        /// Fetches a preview by action Guid; the Guid is not logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<ActionPreview> ActionPreviewGetByIdAsync(Guid actionId)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionPreviewGetByIdAsync(actionId);

            }, MethodBase.GetCurrentMethod(), null);
        }
        #endregion Actions

        #region PatientSetups
        /// <summary>
        /// Tools client; the legacy id is logged inside the tuple and again in the legacy-id slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Noah.Cloud.App.Tools.ApiClient.PagedCollectionOfPatientSetup> PatientSetupsLegacyGetPagedAsync(int legacyId, int skip, int take)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.PatientSetupsLegacyGetPagedAsync(legacyId, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int>(legacyId, skip, take), legacyId);
        }

        #endregion PatientSetups

        #region PatientIdentifications
        /// <summary>
        /// Same logging pattern as the setup lookup above, on the tools client.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfPatientIdentification> PatientIdentificationsLegacyGetPagedAsync(int legacyId, int skip, int take)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await toolsClient.PatientIdentificationsLegacyGetPagedAsync(legacyId, skip, take);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, int, int>(legacyId, skip, take), legacyId);
        }

        #endregion PatientIdentifications

        #region Action
        /// <summary>
        /// Takes no arguments, so the log line holds only the method name and timing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<ICollection<int>> ActionGetDisctinctModuleGroupsAsync()
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ActionGetDisctinctModuleGroupsAsync();
            }, MethodBase.GetCurrentMethod());
        }
        #endregion Actions

        #region Patients
        /// <summary>
        /// All four arguments are logged as one tuple, including the metadata value searched for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Patient> PatientsGetByMetadataAsync(string context, string name, string value, IEnumerable<Noah.Cloud.App.Public.Model.PatientFieldGroup> excludeFields)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.PatientsGetByMetadataAsync(context, name, value, excludeFields);
            }, MethodBase.GetCurrentMethod(), new Tuple<string, string, string, IEnumerable<Noah.Cloud.App.Public.Model.PatientFieldGroup>>(context, name, value, excludeFields));
        }
        #endregion Patients

        #region ManufacturerSetups
        /// <summary>
        /// Code and keys are logged as a tuple, and the code appears again as text in the key slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfManufacturerSetup> ManufacturerSetupsGetPagedByManufacturerCodeAndKeysAsync(int code, IEnumerable<string> keys)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ManufacturerSetupsGetPagedByManufacturerCodeAndKeysAsync(code, keys);
            }, MethodBase.GetCurrentMethod(), new Tuple<int, IEnumerable<string>>(code, keys), 0, code.ToString());
        }


        /// <summary>
        /// The code is logged as the key, with 0 as the legacy id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<string[]> ManufacturerSetupsKeysGetByCodeAsync(int code)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ManufacturerSetupsKeysGetByCodeAsync(code);
            }, MethodBase.GetCurrentMethod(), null, 0, code.ToString());
        }


        /// <summary>
        /// Neither the code nor the key of the deleted setup is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ManufacturerSetupsDeleteByCodeAndKeyAsync(int code, string key, string x_Correlation_ID)
        {
            await ExecuteWithLoggingAsync(async () =>
            {
                await client.ManufacturerSetupsDeleteByCodeAndKeyAsync(code, key, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), null);
        }

        /// <summary>
        /// The create request is logged and the code fills the key slot as text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<PagedCollectionOfManufacturerSetup> ManufacturerSetupsFromCodePostCreateAsync(int code, CreateManufacturerSetupsRequest manufacturerSetups, string x_Correlation_ID)
        {
            return await ExecuteWithLoggingAsync(async () =>
            {
                return await client.ManufacturerSetupsFromCodePostCreateAsync(code, manufacturerSetups, x_Correlation_ID);
            }, MethodBase.GetCurrentMethod(), manufacturerSetups, 0, code.ToString());
        }

        #endregion ManufacturerSetups

        #region Logging
        /// <summary>
        /// One logger for the wrapper, under both names its parts use.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ApiClientWrapper));
        private static ILog Log { get { return log; } }

        /// <summary>
        /// The response-returning faces of the API client the constructors build.
        /// </summary>
        private NoahCloudAppApiClient HttpClient { get { return client; } }
        private NoahCloudAppApiClient _httpApiClient { get { return client; } }

        /// <summary>
        /// Runs the call and logs method, request, legacy id, key and elapsed time; a failure is
        /// logged and rethrown unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<TResult> ExecuteWithLoggingAsync<TResult>(Func<Task<TResult>> call, MethodBase method, object request = null, object legacyId = null, object key = null)
        {
            // The stopwatch starts before the call, so the time in both the debug and the error
            // line covers the whole awaited call.
            var stopWatch = Stopwatch.StartNew();
            try
            {
                // The result itself is never logged; only the request is serialized.
                var result = await call();
                // Checking IsDebugEnabled first skips serializing the request when debug output is
                // off; a null request serializes to the text null.
                if (log.IsDebugEnabled)
                    log.Debug($"{method?.Name}: request {JsonConvert.SerializeObject(request)}, legacy id {legacyId}, key {key}, {stopWatch.ElapsedMilliseconds} ms");
                return result;
            }
            catch (Exception ex)
            {
                // The error line is written whatever the debug setting is, and the request is
                // serialized again for it.
                log.Error($"{method?.Name} failed after {stopWatch.ElapsedMilliseconds} ms: request {JsonConvert.SerializeObject(request)}, legacy id {legacyId}, key {key} - {ex.GetType()}, {ex.GetCombinedMessages()}", ex);
                // A bare throw keeps the original exception and stack trace, so callers such as
                // UserMetadatasLegacyGetByContextAndNameAsync can still catch ApiException by
                // type.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task ExecuteWithLoggingAsync(Func<Task> call, MethodBase method, object request = null, object legacyId = null, object key = null)
        {
            // Adapts a call with no result to the generic overload by returning a dummy true, so
            // both shapes share one timing and logging path.
            await ExecuteWithLoggingAsync(async () => { await call(); return true; }, method, request, legacyId, key);
        }

        /// <summary>
        /// As ExecuteWithLoggingAsync; when the call answers with the entity tag and the entity,
        /// the tag is logged too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<TResult> ExecuteWithTagsAsync<TResult>(Func<Task<TResult>> call, MethodBase method, object request = null, object legacyId = null, object key = null)
        {
            // Timing, logging and rethrow all happen inside ExecuteWithLoggingAsync; this method
            // only adds a tag line after a success.
            var result = await ExecuteWithLoggingAsync(call, method, request, legacyId, key);
            // A Tuple<string, Patient> answer implements ITuple, so tagged[0] is its first item,
            // the tag string; an answer whose first item is "abc" logs "ETag abc". Results that
            // are not tuples, and failed calls, log nothing extra.
            if (result is ITuple tagged)
                log.Debug($"{method?.Name}: ETag {tagged[0]}");
            return result;
        }

        /// <summary>
        /// When this process started; the call metrics count from it.
        /// </summary>
        private static readonly DateTime appStart = Process.GetCurrentProcess().StartTime;

        /// <summary>
        /// Starts the timing of one call.
        /// </summary>
        private void getApiCallMetrics(out Stopwatch stopWatch, out long apiCallStartTSFromAppStartMilliSec)
        {
            // Milliseconds since the process started: a call made 90.5 s after start gives 90500.
            // DateTime.Now and the process StartTime are both local times.
            apiCallStartTSFromAppStartMilliSec = (long)(DateTime.Now - appStart).TotalMilliseconds;
            // The stopwatch times the call itself; the offset above only places its start on the
            // process timeline.
            stopWatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Ends the timing of one call and writes it to the performance log.
        /// </summary>
        private void logApiCallMetrics(Stopwatch stopWatch, long apiCallStartTSFromAppStartMilliSec, string cid, System.Net.Http.Headers.HttpResponseHeaders headers, System.Net.HttpStatusCode statusCode, string apiName)
        {
            // Stopping here fixes the elapsed time before the record is formatted.
            stopWatch.Stop();
            // Writes one semicolon-separated record of API name, correlation id, numeric status,
            // start offset and duration, for example "PatientsGetById;abc;200;90500;35".
            CloudPerformanceLogger.Log.Info($"{apiName};{cid};{(int)statusCode};{apiCallStartTSFromAppStartMilliSec};{stopWatch.ElapsedMilliseconds}");
        }

        /// <summary>
        /// Logs the timing of one call.
        /// </summary>
        private void LogTiming<TResult>(HttpResult<TResult> result, string apiName, Stopwatch sw)
        {
            // A shorter record with no correlation id or start offset: name, numeric status and
            // elapsed ms, for example "Foo;404;12". The stopwatch is read here, not stopped.
            CloudPerformanceLogger.Log.Info($"{apiName};{(int)result.StatusCode};{sw.ElapsedMilliseconds}");
        }

        /// <summary>
        /// Logs the timing of one call, then throws the API exception when its status is not a
        /// success.
        /// </summary>
        private HttpResult<TResult> EnsureSuccess<TResult>(HttpResult<TResult> result, string apiName, Stopwatch sw)
        {
            // The timing is written before the status check, so failed calls are recorded too.
            LogTiming(result, apiName, sw);
            // Any status from 200 to 299 passes, for example 204; a 404 or 500 throws an
            // ApiException carrying that status and the message "<name> failed.".
            if ((int)result.StatusCode < 200 || (int)result.StatusCode > 299)
                throw new ApiException($"{apiName} failed.", (int)result.StatusCode, null);
            return result;
        }
        #endregion Logging

        #region Current User
        /// <summary>
        /// Filled by ReadUserRolesForCurrentUserFromCloudAPI in the secret-based constructor; a
        /// failed load there leaves it unset.
        /// </summary>
        internal UserAccount CurrentUserAccount { get; private set; }
        /// <summary>
        /// Fetched with CurrentUserAccount.RoleId, so it can only be loaded after the account.
        /// </summary>
        internal UserRole CurrentUserRole { get; private set; }

        /// <summary>
        /// Loads the current user's account and role and keeps them; a failure is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadUserRolesForCurrentUserFromCloudAPI()
        {
            try
            {
                // Task.Run moves the async call onto the thread pool before blocking on it, so its
                // continuations do not need the constructor's thread or synchronization context.
                CurrentUserAccount = Task.Run(() => UserAccountsGetSelfAsync()).GetAwaiter().GetResult();
                // If the account call failed this line is not reached; if the account came back
                // null, reading RoleId throws and the catch below logs it.
                CurrentUserRole = Task.Run(() => UserRoleGetByNoahRoleIdAsync(CurrentUserAccount.RoleId)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Errors from the wrapped calls were already logged once by
                // ExecuteWithLoggingAsync, so such a failure shows up twice; the constructor still
                // completes.
                log.Error($"Failed to read the current user's role! - {ex.GetType()}, {ex.GetCombinedMessages()}", ex);
            }
        }

        /// <summary>
        /// One page (1-based) of the complete user accounts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task<PagedCollectionOfCompleteUserAccount> GetUsersAsync(int page, int pageSize)
        {
            // Converts a 1-based page to an offset: page 3 with size 20 gives skip 40 and page 1
            // gives 0; page 0 would give a negative skip, which is passed on as is.
            return await CompleteUserAccountsGetPagedAsync((page - 1) * pageSize, pageSize);
        }
        #endregion Current User
    }
}
