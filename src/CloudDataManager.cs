/*
 * Connects the local system to a cloud service for event subscriptions, global client settings,
 * patient metadata, version and blob-size values, and patient-group membership. Most methods call
 * a cloud access object (PatientCmAccess, PatientsCmAccess, PatientGroupsCmAccess and others).
 * Some then mirror the result into LocalCacheAccess or convert it to a Noah4 shape.
 * Group-membership lookups resolve Guids through CloudDataManager.Current and run their requests
 * concurrently with Task.WhenAll. The cache properties read from TransportCache, and the tenant
 * and configuration values read from PingClient.WebApiAccessor, so those must be set before any
 * member is used.
 */
using AutoMapper;
using Noah.Cloud.App.ApiClient.Api;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Enums;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.ApiClient.Api;
using Noah.Cloud.Common.Public.Model;
using NoahDataInterfaces;
using NoahDataObjects;
using NoahDatabaseCoreCloud.Helpers.Caches;
using NoahDatabaseCoreCloud.Model;
using NoahDatabaseCoreCloud.Model.Mapper;
using NoahErrorDef;
using NoahGlobalObjects;
using NoahServerLib;
using NoahServerProxy;
using NoahSystemCS_SharedLib;
using NoahSystemCS_SharedLib.DatabaseSharedClasses;
using NoahWebIntegration;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AppSetting = Noah.Cloud.Common.Public.Model.AppSetting;
namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// Supports all storage operations that are performed on the consolidated noah4 database.
    /// Many of the methods have overloads to support database queries and database updates using either the string-id or the globally unique id (Guid).
    /// </summary>
    public partial class CloudDataManager : IDisposable
    {
        internal EventOriginCache EventOriginCache { get { return TransportCache.EventOriginCache; } }
        internal PatientLegacyIds PatientLegacyIdsCache { get { return TransportCache.PatientLegacyIds; } }
        internal SessionLegacyIds SessionLegacyIdsCache { get { return TransportCache.SessionLegacyIds; } }
        internal ActionLegacyIds ActionLegacyIdsCache { get { return TransportCache.ActionLegacyIds; } }
        internal Users UsersCache { get { return TransportCache.Users; } }
        internal PatientCache PatientCache { get { return TransportCache.Patient; } }
        /// <summary>
        /// Each property reads through to the shared object on every access and holds no copy, so a
        /// replaced TransportCache or accessor takes effect at once.
        /// </summary>
        internal NoahCloudCfgDatabaseAccesslayer CfgDatabaseAccesslayer { get { return PingClient.WebApiAccessor.CfgDatabaseAccesslayer; } }

        internal Guid TenantId { get { return PingClient.WebApiAccessor.CfgDatabaseAccesslayer.TenantId; } }

        /// <summary>
        /// init static objects.
        /// </summary>
        static CloudDataManager()
        {
            // Runs once per process, so the name changes only when GLOBOB_VERSION changes.
            AudFileFmtName = nameof(Augenblick.augenblick) + "-" + CloudVersionInfo.GLOBOB_VERSION + "TEMPORARY";
        }

        bool IsDisplayableColumn(Noah.Cloud.Common.Public.Model.DataTablesPostModel.ColumnData f)
        {
            return true;
        }

        /// <summary>
        /// Returns the input unchanged when the element is already present, and otherwise returns a
        /// new array with it added. Example: [1,2] plus 2 gives the same [1,2] instance, because
        /// HashSet.Add returns false. [1,2,2] plus 3 gives three distinct values, because building
        /// the set drops the duplicate 2. HashSet enumeration does not promise the input order.
        /// </summary>
        internal static T[] AppendElement<T>(T[] array, T element)
        {
            // Null or empty input skips the set entirely and yields a one-element array.
            if (array == null || array.Length == 0)
                return new T[] { element };

            HashSet<T> tmp = new HashSet<T>(array);
            if (tmp.Add(element))
                return tmp.ToArray();
            else
                return array;
        }

        bool IsAppSettingValid(AppSetting x)
        {
            return true;
        }

        bool IsSubscriptionActive(EventSubscription e)
        {
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work; a false argument does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                TransportCache?.Dispose();
                // Clears the shared Current reference only when it points at this instance, so
                // disposing another instance leaves the active one in place.
                if (Current == this)
                    Current = null;
            }
        }

        #region Events
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private async Task<Guid> EnsureSubscribedAllEventTypesAsync(EventSubscription subscription)
        {
            // A subscription whose callback is not this machine's local receiver URL is returned
            // untouched. The URL built here must match CreateNewEventSubscriptionAsync character
            // for character, or subscriptions created there are never refreshed.
            if (subscription.CallbackUrl != $"{(LocalWebApplication.IsHttps ? "https" : "http")}://localhost:{LocalWebApplication.Port}/api/eventreceiver")
                return subscription.Guid.Guid;

            // Reading Result inside ContinueWith rethrows a failed request as an
            // AggregateException.
            var knownEventTypes = await PingClient.WebApiAccessor.SubscriptionsApi.GetEventtypesAsync()
                .ContinueWith(x => { return x.Result.Select(t => t.Key).ToList(); });

            var relevantEventTypes = new List<string>()
            {
                NoahDataType.APPLICATION_EVENT.ToString(),
                NoahDataType.ACTION.ToString(),
                NoahDataType.PATIENT.ToString(),
                NoahDataType.SESSION.ToString(),
                NoahDataType.USER.ToString(),
                NoahDataType.ACTION_NOTE.ToString(),
                NoahDataType.PATIENT_GROUP.ToString(),
                NoahDataType.PATIENT_TO_PATIENTGROUP.ToString()
            };
            // Every event type the server reports must appear in this list; a single unlisted type
            // logs an error and aborts with an ArgumentException before anything is updated.
            List<string> eventsTypesNotMatchingNoahDataTypes = knownEventTypes.Except(relevantEventTypes).ToList();
            if (eventsTypesNotMatchingNoahDataTypes.Count > 0)
            {
                LogError($"Found unknown Event Type(s) in {nameof(EventSubscription)} {subscription.Guid.Guid}: {string.Join(", ", eventsTypesNotMatchingNoahDataTypes)}");
                throw new ArgumentException($"Found unknown Event Type(s) in {nameof(EventSubscription)} {subscription.Guid.Guid}: {string.Join(", ", eventsTypesNotMatchingNoahDataTypes)}");
            }
            else
            {
                // The comparison runs one way only. Example: server {PATIENT, SESSION} against
                // included {PATIENT} leaves SESSION, so an update is sent. Included names the
                // server does not report never trigger one.
                if (knownEventTypes.Except(subscription.IncludedEventTypes.Select(a => a.Name)).Any())
                {
                    LogMessage($"Found {nameof(EventSubscription)} {subscription.Guid.Guid} to be outdated. Updating ...");
                    // The update replaces the included types with the full server list and keeps
                    // the existing Guid, callback URL and exclusions. The display name and
                    // authentication scheme are set from the current machine and session.
                    var updatedSubscriptions = (await PatientCmAccess.UpdateEventSubscriptionAsync(new EventSubscription()
                    {
                        Guid = subscription.Guid,
                        DisplayName = Environment.MachineName,
                        CallbackUrl = subscription.CallbackUrl,
                        AuthenticationValue = RankedAuthentication.Scheme,
                        ExcludedEventTypes = subscription.ExcludedEventTypes,
                        IncludedEventTypes = knownEventTypes.Select(a => new NamedEntity() { Name = a }).ToList()
                    })).ToList();

                    // Expects exactly one subscription with the same Guid in the reply. None
                    // throws InvalidOperationException, and more than one makes SingleOrDefault
                    // throw.
                    return (updatedSubscriptions.SingleOrDefault(s => s.Guid.Guid == subscription.Guid.Guid) ?? throw new InvalidOperationException($"{nameof(PatientCmAccess)}.{nameof(PatientCmAccess.UpdateEventSubscriptionAsync)} did not return updated subscription {subscription.Guid.Guid}")).Guid.Guid;
                }
                else
                    return subscription.Guid.Guid;
            }
        }

        private async Task<Guid> CreateNewEventSubscriptionAsync()
        {
            // New subscriptions include every type the server reports, without the unknown-type
            // check done in EnsureSubscribedAllEventTypesAsync.
            var knownEventTypes = await PingClient.WebApiAccessor.SubscriptionsApi.GetEventtypesAsync().ContinueWith(x => { return x.Result.Select(t => t.Key).ToList(); });

            LogMessage("Creating EventSubscription ...");
            return (await PatientCmAccess.AddEventSubscriptionAsync(new EventSubscription()
            {
                CallbackUrl = $"{(LocalWebApplication.IsHttps ? "https" : "http")}://localhost:{LocalWebApplication.Port}/api/eventreceiver",
                AuthenticationValue = RankedAuthentication.Scheme,
                DisplayName = Environment.MachineName,
                ExcludedEventTypes = new List<NamedEntity>(),
                IncludedEventTypes = knownEventTypes.Select(a => new NamedEntity() { Name = a }).ToList()
            }))
                .Guid.Guid;
        }

        #endregion Events

        /// <summary>
        /// Marking the authentication as invalid is needed when the authentication token was fetched in the login window (empty username and password) and the cloud silent authentication failed.
        /// In those cases the authentication needs to be resolved in the cloud during the next run of the local system.
        /// </summary>
        internal async Task InvalidateAuthenticationAsync()
        {
            // The local authentication is released first. If that call throws, IsCloudAccount
            // keeps its old value.
            await LocalCacheAccess.ReleaseAuthenticationAsync();
            Settings.Current.IsCloudAccount = false;
        }

        /// <summary>
        /// This method is responsible to clear all temporarily saved authentication data.
        /// It makes sure that once the local application is closed and reopened, the user has to authenticate again (despite having remember me checked).
        /// </summary>
        internal async Task LogOffOnThisDeviceAsync()
        {
            await LocalCacheAccess.ReleaseAuthenticationAsync();
            Settings.Current.IsCloudAccount = false;
        }

        internal async Task SetGlobalClientSettingsAsync(string key, object o)
        {
            // The cloud write runs inside LogOffUntilOnlineAsync with a label naming the key and
            // the value 20. The second delegate is where a local copy is made.
            await LogOffUntilOnlineAsync($"{nameof(SetGlobalClientSettingsAsync)}: {key}", 20, async () =>
            {
                await PatientCmAccess.SetAppSettingAsync(new AppSetting()
                {
                    Category = "GlobalClientSettings",
                    Name = key,
                    Value = o,
                    KeyFilters = PatientCmAccess.PatientKeyFilters
                });
            }, () =>
            {
                // Only values whose exact runtime type is int are mirrored into the local cache;
                // any other type, or null, is written to the cloud only.
                if (o != null && o.GetType() == typeof(int))
                    LocalCacheAccess.GlobalClientsettingsSet((int)o, key);
            });
        }

        internal async Task<object> GetGlobalClientSettingsAsync(string key)
        {
            List<AppSetting> AppSettings = null;
            try
            {
                // Settings are fetched by key, with an empty KeyFilters, and then narrowed to the
                // GlobalClientSettings category below.
                AppSettings = await PatientCmAccess.GetAllAppSettingsAsync(key, new KeyFilters());
            }
            catch (ApiException aex)
            {
                LogError(aex);
                // A 404 is logged and turns into a null result, while any other API error is
                // logged and rethrown.
                if (aex.ErrorCode != (int)HttpStatusCode.NotFound)
                    throw;
            }

            // Returns null when the fetch gave nothing or no entry matches. Two entries with the
            // same category and name make SingleOrDefault throw.
            return AppSettings?.SingleOrDefault(x => x.Category == "GlobalClientSettings" && x.Name == key)?.Value;
        }

        internal async Task RemoveGlobalClientSettingsAsync(string key)
        {
            // The cloud entry is removed before the local cache, so a failed remote call leaves
            // the local copy in place.
            await PatientCmAccess.RemoveAppSettingAsync(new AppSetting() { Category = "GlobalClientSettings", Name = key });

            LocalCacheAccess.RemoveAllAppSettingsFromDatabaseCache(key);
        }

        private async Task<PatientMetadata> PatientMetadatasPutUpdateAsync(int patientId, string context, string name, string metaDataValue)
        {
            // Both metadata writers stamp the record with GetServerTime() rather than the local
            // clock.
            PatientMetadata pm = new PatientMetadata()
            {
                PatientId = patientId,
                Context = context,
                Name = name,
                MetadataValue = metaDataValue,
                Timestamp = GetServerTime()
            };

            // Updates the existing entry addressed by patient id, context and name, passing three
            // type names as the last argument.
            return await PatientsCmAccess.UpdatePatientMetadataAsync(
                    patientId,
                    context,
                    name,
                    pm,
                    new[] { typeof(Noah.Cloud.App.Public.Model.Patient).Name,
                    typeof(PatientMetadatasController).Name,
                    typeof(PatientRelatedController).Name });
        }

        private async Task<PatientMetadata> PatientMetadatasPostCreateAsync(int patientId, string context, string name, string metaDataValue)
        {
            PatientMetadata pm = new PatientMetadata()
            {
                PatientId = patientId,
                Context = context,
                Name = name,
                MetadataValue = metaDataValue,
                Timestamp = GetServerTime()
            };

            // Creates a new entry, again passing the related type names.
            return await PatientsCmAccess.AddPatientMetadataAsync(pm, typeof(PatientRelatedController).Name, typeof(PatientMetadatasController).Name, nameof(Noah.Cloud.App.Public.Model.PatientMetadata));
        }
        #region globob

        /// <summary>
        /// Returns GLOBOB_VERSION of the cloud version info.
        /// Please use this value for noah4 since it will change with the database and not with minor code changes.
        /// </summary>
        internal async Task<int> GetGlobobVersionAsync()
        {
            // Task.FromResult completes at once; no cloud call is made.
            return await Task.FromResult(CloudVersionInfo.GLOBOB_VERSION);
        }

        internal async Task<CloudVersionInfo> GetCloudVersionInfoAsync()
        {
            return await Task.FromResult(CloudVersionInfo);
        }
        #endregion

        #region Settings
        internal async Task<DatabaseBlobs> GetMaxBlobSizesAsync()
        {
            return await Task.FromResult(DatabaseBlobSizes);
        }
        #endregion

        #region Augenblick Items

        internal async Task<List<NoahSystemCS_SharedLib.PortalInfo>> GetPortalInfosAsync()
        {
            return await PingClient.WebApiAccessor.RequestPortalInfoAsync();
        }

        internal async Task<Metadata> GetTenantMetadataAsync(Guid metadataGuid)
        {
            // Returns null when no tenant metadata has this Guid; duplicate Guids make
            // SingleOrDefault throw.
            return (await PatientCmAccess.GetTenantMetadataAsyncAsync())
              .SingleOrDefault(s => s.Guid.Guid == metadataGuid);
        }

        internal async Task<NoahGlobalObjects.Manufacturer> GetManufacturerAsync(Guid manufacturerGuid)
        {
            // The manufacturer list is fetched with false passed in and then filtered locally by
            // Guid.
            return (await AppReleaseCmAccess.GetManufacturersAsync(false))
                .SingleOrDefault(s => s.Guid == manufacturerGuid);
        }

        internal async Task<Noah4PatientGroup[]> GetPatientGroupsAsync()
        {
            // A null summary list becomes an empty array instead of an error.
            var patientGroups = await PatientGroupsCmAccess.LoadSummariesAsync() ?? new List<Noah.Cloud.App.Public.Model.PatientGroup>();

            return patientGroups.Select(x => x.ConvertToNoah4()).ToArray();
        }

        internal async Task<Noah4UserPatientGroup[]> GetPatientGroupUserMembershipsAsync(Guid userGuid)
        {
            // A null reply is replaced by an empty list, so a user without groups yields an empty
            // array.
            var userPatientGroups = await PatientGroupsCmAccess
                .GetUserPatientGroupsAsync(userGuid) ?? new();

            var lookups = userPatientGroups
                .Select(x => x.Guid)
                .Select(async guid =>
            {
                // Goes through the static Current instance rather than this one, and fetches the
                // same user once for each group.
                var patientGroup = await CloudDataManager.Current.GetPatientGroupNoah4Async(guid.Guid);
                var user = await CloudDataManager.Current.GetUserNoah4Async(userGuid);
                return new NoahDataObjects.UserPatientGroup(patientGroup, user);
            });

            // The lookups run concurrently. Task.WhenAll keeps the order of the group list, and
            // one failed lookup fails the whole call.
            var memberships = await Task.WhenAll(lookups.ToList());
            return memberships.Select(x => x.ConvertToNoah4()).ToArray();
        }

        internal async Task PutPatientGroupPatientMemberAsync(Noah4PatientPatientGroup reference)
        {
            var pat = await GetPatientNoah4Async(reference.Patient);
            // The patient reference carries sPatientKeyFilters, unlike the delete path, which
            // builds it from the Guid alone.
            var patientReference = PatientGuidReference.Get(pat.Guid.Guid, PatientCmAccess.sPatientKeyFilters);

            var referenceGroup = await GetPatientGroupNoah4Async(reference.PatientGroup);
            var groupRef = PatientGroupGuidReference.Get(referenceGroup.Guid.Guid);

            // Adds a single patient to a single group under the "members" relation of the
            // PatientGroup type.
            await PatientsCmAccess.AddPatientPatientGroupsRefMemberAsync(
                    patientReference, groupRef, typeof(Noah.Cloud.App.Public.Model.PatientGroup).Name, "members");
        }

        internal async Task PutAllPatientGroupPatientMemberAsync(Noah4PatientPatientGroups references)
        {
            // Patients and groups are resolved concurrently in two separate batches. Each result
            // array keeps the order of references, so entry i in both arrays comes from the same
            // reference.
            var refs = await Task.WhenAll(references
                .Select(x => x.Patient)
                .ToList()
                .Select(async p =>
                {
                    var pat = await GetPatientNoah4Async(p);
                    return PatientGuidReference.Get(pat.Guid.Guid, PatientCmAccess.sPatientKeyFilters);
                }));

            var patGroupRefs = await Task.WhenAll(references.Select(x => x.PatientGroup).ToList().Select(async p =>
            {
                var referenceGroup = await GetPatientGroupNoah4Async(p);
                return PatientGroupGuidReference.Get(referenceGroup.Guid.Guid);
            }));

            // The patient side is sent as the Id values of the resolved references, not as the
            // reference objects.
            await PatientsCmAccess.AddPatientPatientGroupsRefMemberAsync(
                refs.Select(r => r.Id.Value).ToArray(),
                patGroupRefs,
                typeof(Noah.Cloud.App.Public.Model.PatientGroup).Name, "members");
        }

        internal async Task<Noah4PatientPatientGroup[]> GetPatientGroupPatientMembershipsAsync(Guid patientGuid)
        {
            // Because await binds tighter than ??, a null reply from the membership query raises
            // InvalidOperationException instead of returning an empty array.
            var patientGroups = await PatientAccess.GetPatientsMembersOfPatientGroupsAsync(patientGuid.ToString(), "Guid.Guid")
                .ContinueWith(x => x.Result == null ? null : x.Result.ToList()) ?? throw new InvalidOperationException($"GetPatientsMembersOfPatientGroupsAsync returned null.");

            var lookups = patientGroups.Select(x => x.Guid.Guid).Select(async guid =>
            {
                // Each group lookup fetches the same patient again through Current. The pairs come
                // back in the order of the query result.
                var pat = await CloudDataManager.Current.GetPatientNoah4Async(patientGuid);
                var referencePatientGroup = await CloudDataManager.Current.GetPatientGroupNoah4Async(guid);
                return new NoahDataObjects.PatientPatientGroup(pat, referencePatientGroup);
            });

            var memberships = await Task.WhenAll(lookups.ToList());
            return memberships.Select(x => x.ConvertToNoah4()).ToArray();
        }

        internal async Task DeletePatientGroupPatientMemberAsync(Noah4PatientPatientGroup reference)
        {
            var pat = await GetPatientNoah4Async(reference.Patient);
            // Built without key filters, unlike the reference in
            // PutPatientGroupPatientMemberAsync.
            var patientReference = PatientGuidReference.Get(pat.Guid.Guid);

            var referenceGroup = await GetPatientGroupNoah4Async(reference.PatientGroup);
            var groupRef = PatientGroupGuidReference.Get(referenceGroup.Guid.Guid);

            // Removes the link under the same "members" relation used when adding. The type name
            // comes from nameof here, which equals the typeof(...).Name used in the add paths.
            await PatientsCmAccess.RemovePatientPatientGroupsRefMemberAsync(
                patientReference,
                groupRef,
                nameof(Noah.Cloud.App.Public.Model.PatientGroup), "members");
        }

        #endregion
    }
}
