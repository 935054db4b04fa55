// Stand-in for the cloud API client's response-returning faces (client.Responses.XApi): each call answers from the in-memory tenant with status, headers and payload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.Common.Public.Model;
using Action = Noah.Cloud.App.Public.Model.Action;

namespace Noah.Cloud.App.ApiClient
{
    public partial class NoahCloudAppApiClient
    {
        public NoahCloudAppApiResponses Responses { get; } = new NoahCloudAppApiResponses();
    }

    public sealed class NoahCloudAppApiResponses
    {
        public PatientFieldRequirementsFace PatientFieldRequirementsApi { get; } = new PatientFieldRequirementsFace();
        public PatientMetadatasFace PatientMetadatasApi { get; } = new PatientMetadatasFace();
        public ActionsFace ActionsApi { get; } = new ActionsFace();
        public LogsFace LogsApi { get; } = new LogsFace();
        public UserRolesFace UserRolesApi { get; } = new UserRolesFace();
        public ActionCategoriesFace ActionCategoriesApi { get; } = new ActionCategoriesFace();
        public DataTypesFace DataTypesApi { get; } = new DataTypesFace();
        public NoahGlobalSettingsFace NoahGlobalSettingsApi { get; } = new NoahGlobalSettingsFace();
        public ModuleCategoriesFace ModuleCategoriesApi { get; } = new ModuleCategoriesFace();
        public ActionSchemasFace ActionSchemasApi { get; } = new ActionSchemasFace();
        public EventSubscriptionsFace EventSubscriptionsApi { get; } = new EventSubscriptionsFace();
        public PatientSessionsFace PatientSessionsApi { get; } = new PatientSessionsFace();
        public GeneralFace GeneralApi { get; } = new GeneralFace();
        public PatientDatasFace PatientDatasApi { get; } = new PatientDatasFace();
        public ImportFace ImportApi { get; } = new ImportFace();
        public PatientCategoriesFace PatientCategoriesApi { get; } = new PatientCategoriesFace();
        public PatientGroupsFace PatientGroupsApi { get; } = new PatientGroupsFace();
        public PatientsFace PatientsApi { get; } = new PatientsFace();
        public ConnectedAppsFace ConnectedAppsApi { get; } = new ConnectedAppsFace();
        public DataAccessesFace DataAccessesApi { get; } = new DataAccessesFace();

        public sealed class PatientFieldRequirementsFace
        {
            public Task<ApiResponse<PagedCollectionOfPatientFieldRequirements>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<PatientFieldRequirements>.Page<PagedCollectionOfPatientFieldRequirements>(Cloud.PatientFieldRequirements.All(), skip, take));

            /// <summary>
            /// This call ignores x_Correlation_ID, as does every call in this file that takes one,
            /// while the real client sends it as a request header.
            /// </summary>
            public Task<ApiResponse<PatientFieldRequirements>> PutUpdateAsync(Guid patientFieldRequirementsId, UpdatePatientFieldRequirementsRequest request, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var old = Cloud.PatientFieldRequirements.Find(r => r.Guid == patientFieldRequirementsId) ?? throw ApiException.NotFound(nameof(PatientFieldRequirements), patientFieldRequirementsId);
                    var row = new PatientFieldRequirements { Guid = old.Guid, FieldName = request?.FieldName ?? old.FieldName, IsRequired = request?.IsRequired ?? old.IsRequired };
                    Cloud.PatientFieldRequirements.Replace(r => r == old, row);
                    return row;
                }, Cloud.PatientFieldRequirements);
        }

        public sealed class PatientMetadatasFace
        {
            public Task<ApiResponse<PatientMetadata>> GetByContextAndNameAsync(Guid patientId, int moduleId, string context, string name)
                => Reply.Run(() =>
                {
                    var p = CloudRows.PatientById(patientId);
                    return Cloud.PatientMetadatas.Find(m => CloudRows.IsOf(m.PatientId, m.PatientGuid, p) && m.ModuleId == moduleId && m.Context == context && m.Name == name)
                        ?? throw ApiException.NotFound(nameof(PatientMetadata), patientId + "/" + moduleId + "/" + context + "/" + name);
                }, Cloud.PatientMetadatas);

            public Task<ApiResponse<PagedCollectionOfPatientMetadata>> GetPagedAsync(Guid patientId, int skip, int take)
                => Reply.Run(() =>
                {
                    var p = CloudRows.PatientById(patientId);
                    return Table<PatientMetadata>.Page<PagedCollectionOfPatientMetadata>(Cloud.PatientMetadatas.Where(m => CloudRows.IsOf(m.PatientId, m.PatientGuid, p)), skip, take);
                });

            public Task<ApiResponse<PatientMetadata>> PostCreateAsync(Guid patientId, CreatePatientMetadataRequest data, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var p = CloudRows.PatientById(patientId);
                    if (Cloud.PatientMetadatas.Find(m => CloudRows.IsOf(m.PatientId, m.PatientGuid, p) && m.ModuleId == data.ModuleId && m.Context == data.Context && m.Name == data.Name) != null)
                        throw ApiException.Conflict(nameof(PatientMetadata), patientId + "/" + data.Context + "/" + data.Name);
                    return Cloud.PatientMetadatas.Add(new PatientMetadata
                    {
                        Guid = Guid.NewGuid(), PatientId = p.RepAnonID ?? 0, PatientGuid = p.Guid.Guid, ModuleId = data.ModuleId,
                        Context = data.Context, Name = data.Name, MetadataValue = data.MetadataValue, Timestamp = data.Timestamp
                    });
                }, Cloud.PatientMetadatas, HttpStatusCode.Created);

            public Task<ApiResponse<PatientMetadata>> PutUpdateAsync(Guid patientId, Guid id, UpdatePatientMetadataRequest data, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var old = MetadataOf(patientId, id);
                    var row = new PatientMetadata
                    {
                        Guid = old.Guid, PatientId = old.PatientId, PatientGuid = old.PatientGuid, ModuleId = data.ModuleId,
                        Context = data.Context ?? old.Context, Name = data.Name ?? old.Name, MetadataValue = data.MetadataValue, Timestamp = data.Timestamp
                    };
                    Cloud.PatientMetadatas.Replace(m => m == old, row);
                    return row;
                }, Cloud.PatientMetadatas);

            public Task<ApiResponse> DeleteByIdAsync(Guid patientId, Guid id, string x_Correlation_ID = null)
                => Reply.Run(() => { var old = MetadataOf(patientId, id); Cloud.PatientMetadatas.Remove(m => m == old); });

            private static PatientMetadata MetadataOf(Guid patientId, Guid id)
            {
                var p = CloudRows.PatientById(patientId);
                return Cloud.PatientMetadatas.Find(m => m.Guid == id && CloudRows.IsOf(m.PatientId, m.PatientGuid, p))
                    ?? throw ApiException.NotFound(nameof(PatientMetadata), id);
            }
        }

        public sealed class ActionsFace
        {
            public Task<ApiResponse<Action>> GetByIdAsync(Guid actionId, IEnumerable<ActionFieldGroup> excludeFields = null)
                => Reply.Tagged(() =>
                {
                    var a = Cloud.Actions.Find(x => x.Guid == actionId) ?? throw ApiException.NotFound(nameof(Action), actionId);
                    return (CloudRows.Without(a, excludeFields), Cloud.Actions.ETag(a));
                });
        }

        public sealed class LogsFace
        {
            public Task<ApiResponse<ActivityLogRecord>> PostCreateAsync(CreateActivityLogRequest logRequest, string x_Correlation_ID = null)
                => Reply.Run(() => Cloud.ActivityLogs.Add(new ActivityLogRecord
                {
                    Guid = Guid.NewGuid(), UserId = logRequest.UserId, PatientId = logRequest.PatientId, Description = logRequest.Description,
                    Timestamp = logRequest.Timestamp == default(DateTime) ? DateTime.UtcNow : logRequest.Timestamp
                }), Cloud.ActivityLogs, HttpStatusCode.Created);
        }

        public sealed class UserRolesFace
        {
            public Task<ApiResponse<PagedCollectionOfUserRole>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<UserRole>.Page<PagedCollectionOfUserRole>(Cloud.UserRoles.All().OrderBy(r => r.NoahRoleId), skip, take));
        }

        public sealed class ActionCategoriesFace
        {
            public Task<ApiResponse<PagedCollectionOfActionCategory>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<ActionCategory>.Page<PagedCollectionOfActionCategory>(Cloud.ActionCategories, skip, take));
        }

        public sealed class DataTypesFace
        {
            public Task<ApiResponse<PagedCollectionOfNoahDataType>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<NoahDataTypeInfo>.Page<PagedCollectionOfNoahDataType>(Cloud.DataTypes.All().OrderBy(t => t.Code), skip, take));
        }

        public sealed class NoahGlobalSettingsFace
        {
            public Task<ApiResponse<PagedCollectionOfManufacturer>> ManufacturersGetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<Manufacturer>.Page<PagedCollectionOfManufacturer>(Cloud.Manufacturers.All().OrderBy(m => m.ManufacturerNumber), skip, take));

            public Task<ApiResponse<NoahGlobalFiles>> NoahGlobalFilesGetLatestAsync(NoahGlobalFilesType fileType)
                => Reply.Run(() => Cloud.GlobalFiles.Where(f => f.FileType == fileType).OrderByDescending(f => System.Version.TryParse(f.Version, out var v) ? v : new System.Version()).FirstOrDefault()
                    ?? throw ApiException.NotFound(nameof(NoahGlobalFiles), fileType));

            public Task<ApiResponse<int>> VersionGetAsync() => Reply.Run(() => Cloud.GlobalSettingsVersion);

            public Task<ApiResponse<NoahBlobSizeLimits>> NoahBlobSizeLimitsGetAsync() => Reply.Run(() => Cloud.BlobSizeLimits);
        }

        public sealed class ModuleCategoriesFace
        {
            public Task<ApiResponse<PagedCollectionOfModuleCategory>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<ModuleCategory>.Page<PagedCollectionOfModuleCategory>(Cloud.ModuleCategories, skip, take));
        }

        public sealed class ActionSchemasFace
        {
            public Task<ApiResponse<PagedCollectionOfNoahProtocol>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<NoahProtocol>.Page<PagedCollectionOfNoahProtocol>(Cloud.Protocols, skip, take));
        }

        public sealed class EventSubscriptionsFace
        {
            public Task<ApiResponse<PagedCollectionOfEventSubscription>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<EventSubscription>.Page<PagedCollectionOfEventSubscription>(Cloud.EventSubscriptions.All(), skip, take));

            public Task<ApiResponse<EventSubscription>> PostCreateAsync(CreateEventSubscriptionRequest data, string x_Correlation_ID = null)
                => Reply.Run(() => Cloud.EventSubscriptions.Add(new EventSubscription
                {
                    Guid = Guid.NewGuid(), DisplayName = data.DisplayName, CallbackUrl = data.CallbackUrl, AuthenticationValue = data.AuthenticationValue,
                    IncludedEventTypes = (data.IncludedEventTypes ?? new List<NamedEntity>()).ToList(),
                    ExcludedEventTypes = (data.ExcludedEventTypes ?? new List<NamedEntity>()).ToList()
                }), Cloud.EventSubscriptions, HttpStatusCode.Created);

            public Task<ApiResponse<EventSubscription>> PutUpdateAsync(Guid id, UpdateEventSubscriptionRequest data, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var old = Cloud.EventSubscriptions.Find(s => s.Guid.Guid == id) ?? throw ApiException.NotFound(nameof(EventSubscription), id);
                    var row = new EventSubscription
                    {
                        Guid = old.Guid, DisplayName = data.DisplayName ?? old.DisplayName, CallbackUrl = data.CallbackUrl ?? old.CallbackUrl,
                        AuthenticationValue = data.AuthenticationValue ?? old.AuthenticationValue,
                        IncludedEventTypes = (data.IncludedEventTypes ?? old.IncludedEventTypes ?? new List<NamedEntity>()).ToList(),
                        ExcludedEventTypes = (data.ExcludedEventTypes ?? old.ExcludedEventTypes ?? new List<NamedEntity>()).ToList()
                    };
                    Cloud.EventSubscriptions.Replace(s => s == old, row);
                    return row;
                }, Cloud.EventSubscriptions);
        }

        public sealed class PatientSessionsFace
        {
            public Task<ApiResponse<Session>> GetByIdAsync(Guid sessionId)
                => Reply.Run(() => Cloud.Sessions.Find(s => s.Guid == sessionId) ?? throw ApiException.NotFound(nameof(Session), sessionId), Cloud.Sessions);
        }

        public sealed class GeneralFace
        {
            public Task<ApiResponse<VersionInfo>> GetVersionInfoAsync() => Reply.Run(() => Cloud.VersionInfo);

            public Task<ApiResponse<ICollection<PortalInfo>>> GetPortalInfosAsync()
                => Reply.Run(() => (ICollection<PortalInfo>)Cloud.PortalInfos.Select(p => new PortalInfo { Name = p.Name, Url = p.Url }).ToList());
        }

        public sealed class PatientDatasFace
        {
            public Task<ApiResponse<Metadata>> MetadataGetByIdAsync(Guid id)
                => Reply.Run(() => Cloud.TenantMetadatas.Find(m => m.Guid.Guid == id) ?? throw ApiException.NotFound(nameof(Metadata), id), Cloud.TenantMetadatas);
        }

        public sealed class ImportFace
        {
            /// <summary>Creates every action of the import (as the legacy create does) and answers with their ids.</summary>
            public Task<ApiResponse<ICollection<string>>> PostImportActionsLegacyAsync(CreateImportActionsLegacyRequest import, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var client = new NoahActionsApiClient();
                    ICollection<string> ids = new List<string>();
                    foreach (var r in import?.Actions ?? new List<CreateActionLegacyRequest>())
                        ids.Add(client.AddActionLegacyAsync(r, x_Correlation_ID).GetAwaiter().GetResult().Data.Guid.ToString());
                    return ids;
                }, HttpStatusCode.Created);
        }

        public sealed class PatientCategoriesFace
        {
            public Task<ApiResponse<PagedCollectionOfPatientCategory>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<PatientCategory>.Page<PagedCollectionOfPatientCategory>(Cloud.PatientCategories.All().OrderBy(c => c.FieldTech_ID), skip, take));

            public Task<ApiResponse<PatientCategory>> GetByIdAsync(Guid id) => Reply.Run(() => Category(id), Cloud.PatientCategories);

            public Task<ApiResponse<PatientCategory>> PostCreateAsync(CreatePatientCategoryRequest body, string x_Correlation_ID = null)
                => Reply.Run(() => Cloud.PatientCategories.Add(new PatientCategory
                {
                    Guid = Guid.NewGuid(),
                    FieldTech_ID = CloudRows.NewLegacyId(Cloud.PatientCategories, body.FieldTech_ID, c => c.FieldTech_ID, nameof(PatientCategory)),
                    Name = body.Name, Description = body.Description
                }), Cloud.PatientCategories, HttpStatusCode.Created);

            public Task<ApiResponse<PatientCategory>> PutUpdateAsync(Guid patientCategoryId, UpdatePatientCategoryRequest body, string eTag, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var old = Category(patientCategoryId);
                    CloudRows.CheckETag(Cloud.PatientCategories, old, eTag, nameof(PatientCategory), patientCategoryId);
                    var row = new PatientCategory { Guid = old.Guid, FieldTech_ID = old.FieldTech_ID, Name = body.Name ?? old.Name, Description = body.Description ?? old.Description };
                    Cloud.PatientCategories.Replace(c => c == old, row);
                    return row;
                }, Cloud.PatientCategories);

            public Task<ApiResponse> DeleteByIdAsync(Guid patientCategoryId, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var old = Category(patientCategoryId);
                    Cloud.PatientCategoryMembers.Remove(m => m.PatientCategoryGuid == old.Guid);
                    Cloud.PatientCategories.Remove(c => c == old);
                });

            public Task<ApiResponse> PatientMemberPutAsync(Guid patientCategoryId, Guid patientId, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var c = Category(patientCategoryId);
                    var p = CloudRows.PatientById(patientId);
                    if (Cloud.PatientCategoryMembers.Find(m => m.PatientCategoryGuid == c.Guid && m.PatientGuid == p.Guid.Guid) == null)
                        Cloud.PatientCategoryMembers.Add(new PatientPatientCategory { PatientCategoryGuid = c.Guid, PatientGuid = p.Guid.Guid, PatientId = p.RepAnonID });
                });

            public Task<ApiResponse> PatientMemberDeleteAsync(Guid patientCategoryId, Guid patientId, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var c = Category(patientCategoryId);
                    if (Cloud.PatientCategoryMembers.Remove(m => m.PatientCategoryGuid == c.Guid && m.PatientGuid == patientId) == 0)
                        throw ApiException.NotFound(nameof(PatientPatientCategory), patientCategoryId + "/" + patientId);
                });

            public Task<ApiResponse<PagedCollectionOfPatientPatientCategory>> PatientMembershipsGetPagedAsync(Guid patientId, int skip, int take)
                => Reply.Run(() =>
                {
                    var p = CloudRows.PatientById(patientId);
                    return Table<PatientPatientCategory>.Page<PagedCollectionOfPatientPatientCategory>(Cloud.PatientCategoryMembers.Where(m => m.PatientGuid == p.Guid.Guid), skip, take);
                });

            public Task<ApiResponse<PagedCollectionOfPatientPatientCategory>> PatientMembersGetPagedAsync(Guid patientCategoryId, int skip, int take)
                => Reply.Run(() =>
                {
                    var c = Category(patientCategoryId);
                    return Table<PatientPatientCategory>.Page<PagedCollectionOfPatientPatientCategory>(Cloud.PatientCategoryMembers.Where(m => m.PatientCategoryGuid == c.Guid), skip, take);
                });

            internal static PatientCategory Category(Guid id)
                => Cloud.PatientCategories.Find(c => c.Guid == id) ?? throw ApiException.NotFound(nameof(PatientCategory), id);
        }

        public sealed class PatientGroupsFace
        {
            public Task<ApiResponse<PagedCollectionOfPatientGroup>> GetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<PatientGroup>.Page<PagedCollectionOfPatientGroup>(Cloud.PatientGroups.All(), skip, take));

            public Task<ApiResponse<PagedCollectionOfUserAccountPatientGroup>> UserMembershipsGetPagedAsync(Guid userAccountId, int skip, int take)
                => Reply.Run(() =>
                {
                    var u = CloudRows.UserById(userAccountId);
                    return Table<UserAccountPatientGroup>.Page<PagedCollectionOfUserAccountPatientGroup>(Cloud.PatientGroupUsers.Where(m => m.UserAccountGuid == u.Guid), skip, take);
                });

            public Task<ApiResponse<PagedCollectionOfPatientPatientGroup>> PatientMembershipsGetPagedAsync(Guid patientId, int skip, int take)
                => Reply.Run(() =>
                {
                    var p = CloudRows.PatientById(patientId);
                    return Table<PatientPatientGroup>.Page<PagedCollectionOfPatientPatientGroup>(Cloud.PatientGroupMembers.Where(m => m.PatientGuid == p.Guid.Guid), skip, take);
                });

            public Task<ApiResponse> PatientMemberPutAsync(Guid patientGroupId, Guid patientId, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var g = Group(patientGroupId);
                    var p = CloudRows.PatientById(patientId);
                    if (Cloud.PatientGroupMembers.Find(m => m.PatientGroupGuid == g.Guid.Guid && m.PatientGuid == p.Guid.Guid) == null)
                        Cloud.PatientGroupMembers.Add(new PatientPatientGroup { PatientGroupGuid = g.Guid.Guid, PatientGuid = p.Guid.Guid });
                });

            /// <summary>The patient's group memberships become exactly the groups of the request.</summary>
            public Task<ApiResponse> PatientMemberAllPutAsync(Guid patientId, UpdatePatientGroupsPatientMembersAllRequest body, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var p = CloudRows.PatientById(patientId);
                    var groups = (body?.PatientGroupIds ?? new List<Guid>()).Distinct().Select(Group).ToList();
                    Cloud.PatientGroupMembers.Remove(m => m.PatientGuid == p.Guid.Guid);
                    foreach (var g in groups)
                        Cloud.PatientGroupMembers.Add(new PatientPatientGroup { PatientGroupGuid = g.Guid.Guid, PatientGuid = p.Guid.Guid });
                });

            public Task<ApiResponse> PatientMemberDeleteAsync(Guid patientGroupId, Guid patientId, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var g = Group(patientGroupId);
                    if (Cloud.PatientGroupMembers.Remove(m => m.PatientGroupGuid == g.Guid.Guid && m.PatientGuid == patientId) == 0)
                        throw ApiException.NotFound(nameof(PatientPatientGroup), patientGroupId + "/" + patientId);
                });

            internal static PatientGroup Group(Guid id)
                => Cloud.PatientGroups.Find(g => g.Guid.Guid == id) ?? throw ApiException.NotFound(nameof(PatientGroup), id);
        }

        public sealed class PatientsFace
        {
            public Task<ApiResponse<int>> CountAsync() => Reply.Run(() => Cloud.Patients.Count(p => true));

            public Task<ApiResponse<PagedCollectionOfPatient>> GetPagedFilteredAsync(int skip, int take, PatientsFilter filter)
                => Reply.Run(() => Table<Patient>.Page<PagedCollectionOfPatient>(Cloud.Patients.Where(p =>
                    (string.IsNullOrEmpty(filter?.PatientNo) || p.PatientNo == filter.PatientNo)
                    && Same(filter?.FirstName, p.FirstName) && Same(filter?.LastName, p.LastName)).OrderBy(p => p.RepAnonID), skip, take));

            /// <summary>Groups of two or more patients with the same first name, last name and birth date.</summary>
            public Task<ApiResponse<PagedCollectionOfPatientDuplicates>> DuplicatesGetPagedAsync(int skip, int take)
                => Reply.Run(() => Table<PatientDuplicates>.Page<PagedCollectionOfPatientDuplicates>(DuplicateGroups(Cloud.Patients.All()), skip, take));

            /// <summary>The patients that match every field the request sets; without fields, the duplicate groups of all patients.</summary>
            public Task<ApiResponse<DuplicatePatientResponse>> PostAdvancedDuplicatesPagedAsync(int skip, int take, DuplicatePatientRequest dpr)
                => Reply.Run(() =>
                {
                    if (string.IsNullOrEmpty(dpr?.PatientNo) && string.IsNullOrEmpty(dpr?.FirstName) && string.IsNullOrEmpty(dpr?.LastName) && dpr?.BirthDate == null)
                    {
                        var groups = DuplicateGroups(Cloud.Patients.All());
                        return new DuplicatePatientResponse { TotalCount = groups.Count, Duplicates = groups.Skip(skip).Take(take).ToList() };
                    }
                    var found = Cloud.Patients.Where(p => (string.IsNullOrEmpty(dpr.PatientNo) || p.PatientNo == dpr.PatientNo)
                        && Same(dpr.FirstName, p.FirstName) && Same(dpr.LastName, p.LastName)
                        && (dpr.BirthDate == null || p.BirthDate?.Date == dpr.BirthDate.Value.Date)).OrderBy(p => p.RepAnonID).ToList();
                    var page = found.Skip(skip).Take(take).ToList();
                    return new DuplicatePatientResponse
                    {
                        TotalCount = found.Count,
                        Duplicates = page.Count == 0 ? new List<PatientDuplicates>() : new List<PatientDuplicates> { new PatientDuplicates { Patients = page } }
                    };
                });

            /// <summary>Moves the sessions and actions of the patient to the destination patient, then removes the patient.</summary>
            public Task<ApiResponse> MergePutAsync(Guid patientId, Guid dstPatientId, string x_Correlation_ID = null)
                => Reply.Run(() =>
                {
                    var src = CloudRows.PatientById(patientId);
                    var dst = CloudRows.PatientById(dstPatientId);
                    if (src == dst)
                        throw new ApiException("A patient cannot be merged into itself", 400, "{\"type\":\"Patient\",\"status\":400}");
                    foreach (var s in Cloud.Sessions.Where(x => CloudRows.IsOf(x.PatientId, x.PatientGuid, src)))
                    {
                        s.PatientId = dst.RepAnonID ?? 0;
                        s.PatientGuid = dst.Guid.Guid;
                        Cloud.Sessions.Touch(s);
                    }
                    foreach (var a in Cloud.Actions.Where(x => src.RepAnonID != null && x.PatientId == src.RepAnonID))
                    {
                        a.PatientId = dst.RepAnonID ?? 0;
                        Cloud.Actions.Touch(a);
                    }
                    CloudRows.RemovePatient(src);
                });

            private static bool Same(string wanted, string value) => string.IsNullOrEmpty(wanted) || string.Equals(wanted.Trim(), value?.Trim(), StringComparison.OrdinalIgnoreCase);

            private static List<PatientDuplicates> DuplicateGroups(IEnumerable<Patient> patients)
                => patients.Where(p => !string.IsNullOrWhiteSpace(p.FirstName) && !string.IsNullOrWhiteSpace(p.LastName) && p.BirthDate != null)
                    .GroupBy(p => (p.FirstName.Trim().ToUpperInvariant(), p.LastName.Trim().ToUpperInvariant(), p.BirthDate.Value.Date))
                    .Where(g => g.Count() > 1)
                    .Select(g => new PatientDuplicates { Patients = g.OrderBy(p => p.RepAnonID).ToList() })
                    .ToList();
        }

        public sealed class ConnectedAppsFace
        {
            /// <summary>The connected apps last seen on or after the date (all of them without a date).</summary>
            public Task<ApiResponse<ConnectedAppsResponse>> GetAsync(DateTime? sinceDate)
                => Reply.Run(() => new ConnectedAppsResponse { ConnectedApps = Cloud.ConnectedApps.Where(a => sinceDate == null || a.LastAccess >= sinceDate.Value) });
        }

        public sealed class DataAccessesFace
        {
            public Task<ApiResponse<CurrentDataAccess>> GetCurrentAsync()
                => Reply.Run(() => new CurrentDataAccess
                {
                    TenantId = Cloud.TenantId, UserAccountGuid = Cloud.CurrentDataAccess.UserAccountGuid
                });
        }
    }

    /// <summary>Turns a body that works on the tables (and throws ApiException) into the response the faces return.</summary>
    internal static class Reply
    {
        internal static Task<ApiResponse<T>> Run<T>(Func<T> body, HttpStatusCode ok = HttpStatusCode.OK)
            => Tagged<T>(() => (body(), (string)null), ok);

        /// <summary>As Run; a payload that is a row of the table is answered with the row's ETag header.</summary>
        internal static Task<ApiResponse<T>> Run<T, TRow>(Func<T> body, Table<TRow> tagFrom, HttpStatusCode ok = HttpStatusCode.OK) where TRow : class
            => Tagged<T>(() => { var p = body(); return (p, p is TRow row ? tagFrom.ETag(row) : null); }, ok);

        /// <summary>The body gives the payload and its ETag (null for none).</summary>
        internal static Task<ApiResponse<T>> Tagged<T>(Func<(T payload, string eTag)> body, HttpStatusCode ok = HttpStatusCode.OK)
        {
            try
            {
                var (payload, eTag) = body();
                var response = new ApiResponse<T> { HttpStatusCode = ok, Payload = payload };
                if (eTag != null)
                    response.HttpResponseHeaders.ETag = EntityTagHeaderValue.Parse(eTag);
                return Task.FromResult(response);
            }
            catch (ApiException e)
            {
                return Task.FromResult(new ApiResponse<T> { HttpStatusCode = (HttpStatusCode)e.StatusCode, Body = e.Response ?? e.Message });
            }
        }

        internal static Task<ApiResponse> Run(System.Action body)
        {
            try
            {
                body();
                return Task.FromResult(new ApiResponse { HttpStatusCode = HttpStatusCode.NoContent });
            }
            catch (ApiException e)
            {
                return Task.FromResult(new ApiResponse { HttpStatusCode = (HttpStatusCode)e.StatusCode, Body = e.Response ?? e.Message });
            }
        }
    }
}
