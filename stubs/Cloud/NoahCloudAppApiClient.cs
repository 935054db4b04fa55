// Stand-in for the cloud service's main API client: every call works on the in-memory tenant (Cloud).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.AdvancedSearch;
using Action = Noah.Cloud.App.Public.Model.Action;

namespace Noah.Cloud.App.ApiClient
{
    public partial class NoahCloudAppApiClient
    {
        /// <summary>
        /// Every argument is ignored in this stub, so the base URL, authentication settings,
        /// credentials, scopes and handler change nothing, unlike the real client, which sends its
        /// calls over HTTP to the given base URL.
        /// </summary>
        public NoahCloudAppApiClient(string baseUrl, bool useAuthentication, string tokenEndpointUrl, string clientId, string clientSecret, string[] extraScopes, HttpClientHandler handler)
        {
            // No connection to open: every call is answered by the in-memory tenant.
        }

        public void SetTenantId(Guid tenantId) => Cloud.TenantId = tenantId;

        public async Task<VersionInfo> GetVersionInfoAsync() => Cloud.VersionInfo;

        public async Task ExternalEventsPostCreateAsync(ExternalEventRequest request, string x_Correlation_ID) => Cloud.ExternalEvents.Add(request);

        #region Patients
        public async Task<Tuple<string, Patient>> PatientsGetByLegacyIdAsync(int legacyPatientId, IEnumerable<PatientFieldGroup> excludeFields)
            => Tagged(Cloud.Patients, CloudRows.PatientByLegacyId(legacyPatientId));

        public async Task<Tuple<string, Patient>> PatientsGetByIdAsync(Guid patientId, IEnumerable<PatientFieldGroup> excludeFields)
            => Tagged(Cloud.Patients, CloudRows.PatientById(patientId));

        public async Task<Patient> PatientsGetByMetadataAsync(string context, string name, string value, IEnumerable<PatientFieldGroup> excludeFields)
        {
            var matches = Cloud.PatientMetadatas.Where(x => x.Context == context && x.Name == name && x.MetadataValue == value);
            return Cloud.Patients.Find(p => matches.Any(x => CloudRows.IsOf(x.PatientId, x.PatientGuid, p)))
                ?? throw ApiException.NotFound(nameof(Patient), context + "/" + name + "=" + value);
        }

        public async Task<PagedCollectionOfPatient> PatientsPostAdvancedSearchPagedAsync(int skip, int take, AdvancedSearchInput body, string x_Correlation_ID, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var found = Cloud.Patients.Where(p => Matches(body?.FirstName, p.FirstName) && Matches(body?.LastName, p.LastName) && Matches(body?.PatientNo, p.PatientNo));
            return Table<Patient>.Page<PagedCollectionOfPatient>(found, skip, take);
        }

        public async Task<PagedCollectionOfPatient> PatientsGetListByManufacturerCodeAndIdentificationAsync(int manufacturerCode, string identification, int skip, int take)
        {
            var identifications = Cloud.PatientIdentifications.Where(i => i.ManufacturerCode == manufacturerCode && i.Identification == identification);
            return Table<Patient>.Page<PagedCollectionOfPatient>(Cloud.Patients.Where(p => identifications.Any(i => CloudRows.IsOf(i.PatientId, i.PatientGuid, p))), skip, take);
        }

        public async Task<Patient> PatientsPostCreateAsync(CreatePatientRequest createPatient, string x_Correlation_ID)
        {
            int id = CloudRows.NewLegacyId(Cloud.Patients, createPatient.RepAnonID, x => x.RepAnonID, nameof(Patient));
            return Cloud.Patients.Add(new Patient
            {
                Guid = Guid.NewGuid(), RepAnonID = id, PatientNo = createPatient.PatientNo, FirstName = createPatient.FirstName,
                LastName = createPatient.LastName, BirthDate = createPatient.BirthDate, Gender = createPatient.Gender
            });
        }

        public async Task<Patient> PatientsPutUpdateLegacyAsync(int legacyPatientId, UpdatePatientLegacyRequest request, string eTag, string x_Correlation_ID)
            => UpdatePatient(CloudRows.PatientByLegacyId(legacyPatientId), eTag, request.PatientNo, request.FirstName, request.LastName, request.BirthDate, request.Gender);

        public async Task<Patient> PatientsPutUpdateAsync(Guid patientId, UpdatePatientRequest request, string Etag, string x_Correlation_ID)
            => UpdatePatient(CloudRows.PatientById(patientId), Etag, request.PatientNo, request.FirstName, request.LastName, request.BirthDate, request.Gender);

        private static Patient UpdatePatient(Patient p, string eTag, string patientNo, string firstName, string lastName, DateTime? birthDate, int gender)
        {
            CloudRows.CheckETag(Cloud.Patients, p, eTag, nameof(Patient), p.RepAnonID);
            p.PatientNo = patientNo;
            p.FirstName = firstName;
            p.LastName = lastName;
            p.BirthDate = birthDate;
            p.Gender = gender;
            Cloud.Patients.Touch(p);
            return p;
        }

        public async Task PatientsDeleteByIdAsync(Guid patientId, string x_Correlation_ID) => CloudRows.RemovePatient(CloudRows.PatientById(patientId));
        #endregion Patients

        #region PatientIdentifications
        public async Task<PatientIdentification> PatientIdentificationsPostCreateAsync(Guid patientId, CreatePatientIdentificationRequest data, string x_Correlation_ID)
        {
            var p = CloudRows.PatientById(patientId);
            return Cloud.PatientIdentifications.Add(new PatientIdentification
            {
                Guid = Guid.NewGuid(), PatientId = p.RepAnonID ?? 0, PatientGuid = p.Guid, ManufacturerCode = data.ManufacturerCode, Identification = data.Identification
            });
        }

        public async Task PatientIdentificationsDeleteByLegacyIdAndManufacturerCodeAsync(int legacyPatientId, int manufacturerCode, string identification, string x_Correlation_ID)
        {
            var p = CloudRows.PatientByLegacyId(legacyPatientId);
            if (Cloud.PatientIdentifications.Remove(i => CloudRows.IsOf(i.PatientId, i.PatientGuid, p) && i.ManufacturerCode == manufacturerCode && i.Identification == identification) == 0)
                throw ApiException.NotFound(nameof(PatientIdentification), legacyPatientId + "/" + manufacturerCode + "/" + identification);
        }
        #endregion PatientIdentifications

        #region Sessions
        public async Task<Session> PatientSessionsGetByLegacySessionIdOnlyAsync(int legacySessionId) => CloudRows.SessionByLegacyId(legacySessionId);

        public async Task<Session> PatientSessionsLegacyPostCreateAsync(int legacyPatientId, CreateSessionLegacyRequest createSession, string x_Correlation_ID)
        {
            var p = CloudRows.PatientByLegacyId(legacyPatientId);
            int id = CloudRows.NewLegacyId(Cloud.Sessions, null, x => x.ID, nameof(Session));
            return Cloud.Sessions.Add(new Session { Guid = Guid.NewGuid(), ID = id, PatientId = legacyPatientId, PatientGuid = p.Guid, SessionDate = createSession.SessionDate });
        }

        public async Task PatientSessionsDeleteByLegacyIdAsync(int legacySessionId, string x_Correlation_ID) => CloudRows.RemoveSession(CloudRows.SessionByLegacyId(legacySessionId));
        #endregion Sessions

        #region PatientSetups
        public async Task<PagedCollectionOfPatientSetup> PatientSetupsGetPagedByModuleGroupAsync(int moduleGroup, int skip, int take)
            => Table<PatientSetup>.Page<PagedCollectionOfPatientSetup>(Cloud.PatientSetups.Where(s => s.ModuleGroup == moduleGroup), skip, take);

        public async Task<Tuple<string, PatientSetup>> PatientSetupsGetByLegacyIdAndModuleIdAsync(int legacyId, int moduleId)
            => Tagged(Cloud.PatientSetups, CloudRows.SetupOf(legacyId, moduleId));

        public async Task<PatientSetup> PatientSetupsPostCreateLegacyAsync(int legacyPatientId, CreatePatientSetupLegacyRequest request, string x_Correlation_ID)
        {
            var p = CloudRows.PatientByLegacyId(legacyPatientId);
            if (Cloud.PatientSetups.Find(s => CloudRows.IsOf(s.PatientId, s.PatientGuid, p) && s.ModuleId == request.ModuleId) != null)
                throw ApiException.Conflict(nameof(PatientSetup), legacyPatientId + "/" + request.ModuleId);
            return Cloud.PatientSetups.Add(new PatientSetup
            {
                Guid = Guid.NewGuid(), PatientId = legacyPatientId, PatientGuid = p.Guid, ModuleId = request.ModuleId, ModuleGroup = request.ModuleGroup, Data = request.Data
            });
        }

        public async Task<PatientSetup> PatientSetupsPutUpdateLegacyAsync(int legacyPatientId, int moduleId, UpdatePatientSetupLegacyRequest request, string etag, string x_Correlation_ID)
        {
            var s = CloudRows.SetupOf(legacyPatientId, moduleId);
            CloudRows.CheckETag(Cloud.PatientSetups, s, etag, nameof(PatientSetup), legacyPatientId + "/" + moduleId);
            s.ModuleGroup = request.ModuleGroup;
            s.Data = request.Data;
            Cloud.PatientSetups.Touch(s);
            return s;
        }

        public async Task PatientSetupsDeleteByLegacyIdAndModuleIdAsync(int legacyPatientId, int moduleId, string x_Correlation_ID)
        {
            var s = CloudRows.SetupOf(legacyPatientId, moduleId);
            Cloud.PatientSetups.Remove(x => x == s);
        }
        #endregion PatientSetups

        #region UserMetadata
        public async Task<Tuple<string, UserMetadata>> UserMetadatasLegacyGetByContextAndNameAsync(int legacyId, int moduleId, string context, string name)
        {
            var m = Cloud.UserMetadatas.Find(x => x.LegacyId == legacyId && x.ModuleId == moduleId && x.Context == context && x.Name == name)
                ?? throw ApiException.NotFound(nameof(UserMetadata), legacyId + "/" + moduleId + "/" + context + "/" + name);
            return Tagged(Cloud.UserMetadatas, m);
        }

        public async Task<UserMetadata> UserMetadataPostCreateAsync(Guid userId, CreateUserMetadataRequest data, string x_Correlation_ID)
        {
            var u = CloudRows.UserById(userId);
            int legacyId = data.LegacyId != 0 ? data.LegacyId : u.LegacyId;
            if (Cloud.UserMetadatas.Find(x => x.UserGuid == userId && x.ModuleId == data.ModuleId && x.Context == data.Context && x.Name == data.Name) != null)
                throw ApiException.Conflict(nameof(UserMetadata), legacyId + "/" + data.ModuleId + "/" + data.Context + "/" + data.Name);
            return Cloud.UserMetadatas.Add(new UserMetadata
            {
                Guid = Guid.NewGuid(), UserGuid = userId, LegacyId = legacyId, ModuleId = data.ModuleId, Context = data.Context, Name = data.Name, MetadataValue = data.MetadataValue
            });
        }

        public async Task<UserMetadata> UserMetadataPutUpdateAsync(Guid userId, Guid id, UpdateUserMetadataRequest data, string eTag, string x_Correlation_ID)
        {
            var m = Cloud.UserMetadatas.Find(x => x.UserGuid == userId && x.Guid == id) ?? throw ApiException.NotFound(nameof(UserMetadata), id);
            CloudRows.CheckETag(Cloud.UserMetadatas, m, eTag, nameof(UserMetadata), id);
            if (data.LegacyId != 0) m.LegacyId = data.LegacyId;
            m.ModuleId = data.ModuleId;
            m.Context = data.Context ?? m.Context;
            m.Name = data.Name ?? m.Name;
            m.MetadataValue = data.MetadataValue;
            Cloud.UserMetadatas.Touch(m);
            return m;
        }

        public async Task UserMetadataDeleteByIdAsync(Guid userId, Guid id, string x_Correlation_ID)
        {
            if (Cloud.UserMetadatas.Remove(x => x.UserGuid == userId && x.Guid == id) == 0)
                throw ApiException.NotFound(nameof(UserMetadata), id);
        }
        #endregion UserMetadata

        #region Tenant metadata
        public async Task<Tuple<string, Metadata>> MetadataGetByContextAndNameAsync(int moduleId, string context, string name)
        {
            var m = Cloud.TenantMetadatas.Find(x => x.ModuleId == moduleId && x.Context == context && x.Name == name)
                ?? throw ApiException.NotFound(nameof(Metadata), moduleId + "/" + context + "/" + name);
            return Tagged(Cloud.TenantMetadatas, m);
        }

        public async Task<Metadata> MetadataPostCreateAsync(CreateMetadataRequest data, string x_Correlation_ID)
        {
            if (Cloud.TenantMetadatas.Find(x => x.ModuleId == data.ModuleId && x.Context == data.Context && x.Name == data.Name) != null)
                throw ApiException.Conflict(nameof(Metadata), data.ModuleId + "/" + data.Context + "/" + data.Name);
            return Cloud.TenantMetadatas.Add(new Metadata
            {
                Guid = Guid.NewGuid(), ModuleId = data.ModuleId, Context = data.Context, Name = data.Name, MetadataValue = data.MetadataValue, MetadataType = data.MetadataType
            });
        }

        public async Task<Metadata> MetadataPutUpdateAsync(Guid id, UpdateMetadataRequest data, string eTag, string x_Correlation_ID)
        {
            var m = Cloud.TenantMetadatas.Find(x => x.Guid.Guid == id) ?? throw ApiException.NotFound(nameof(Metadata), id);
            CloudRows.CheckETag(Cloud.TenantMetadatas, m, eTag, nameof(Metadata), id);
            m.ModuleId = data.ModuleId;
            m.Context = data.Context ?? m.Context;
            m.Name = data.Name ?? m.Name;
            m.MetadataValue = data.MetadataValue;
            m.MetadataType = data.MetadataType ?? m.MetadataType;
            Cloud.TenantMetadatas.Touch(m);
            return m;
        }

        public async Task MetadataDeleteByIdAsync(Guid id, string x_Correlation_ID)
        {
            if (Cloud.TenantMetadatas.Remove(x => x.Guid.Guid == id) == 0)
                throw ApiException.NotFound(nameof(Metadata), id);
        }
        #endregion Tenant metadata

        #region Actions
        public async Task<Action> ActionsGetByLegacyActionIdAsync(int legacyActionId, IEnumerable<ActionFieldGroup> excludeFields)
        {
            var a = Cloud.Actions.Find(x => x.ID == legacyActionId)
                ?? throw ApiException.NotFound("ActionContentRequestResult", legacyActionId);
            return CloudRows.Without(a, excludeFields);
        }

        public async Task<Action> ActionsPostCreateLegacyAsync(CreateActionLegacyRequest request, string x_Correlation_ID)
        {
            var session = request.SessionId != 0 ? CloudRows.SessionByLegacyId(request.SessionId) : null;
            var p = CloudRows.PatientByLegacyId(request.PatientId != 0 ? request.PatientId : session?.PatientId ?? 0);
            int id = CloudRows.NewLegacyId(Cloud.Actions, request.Legacy_Action_Id, x => x.ID, nameof(Action));
            return Cloud.Actions.Add(new Action
            {
                Guid = Guid.NewGuid(), ID = id, PatientId = p.RepAnonID ?? 0, SessionId = request.SessionId, Created_By = request.Created_By,
                Created_With = request.Created_With, Data_Type = request.Data_Type, Encoding = request.Encoding, Module_Id = request.Module_Id,
                Module_Group = request.Module_Group, State = request.State, Type = request.Type, Updated_By = request.Updated_By,
                Description = request.Description, ActionDate = request.ActionDate, Data = request.Data, References = (request.References ?? new List<int>()).ToList()
            });
        }

        public async Task<Action> ActionPutUpdateLegacyAsync(int legacyActionId, UpdateActionLegacyRequest request, string eTag, string x_Correlation_ID)
        {
            var a = CloudRows.ActionByLegacyId(legacyActionId);
            CloudRows.CheckETag(Cloud.Actions, a, eTag, nameof(Action), legacyActionId);
            a.Created_By = request.Created_By;
            a.Created_With = request.Created_With;
            a.Data_Type = request.Data_Type;
            a.Encoding = request.Encoding;
            a.Module_Id = request.Module_Id;
            a.Module_Group = request.Module_Group;
            a.State = request.State;
            a.Type = request.Type;
            a.Updated_By = request.Updated_By;
            a.Description = request.Description;
            a.ActionDate = request.ActionDate;
            if (request.Data != null) a.Data = request.Data;
            if (request.References != null) a.References = request.References.ToList();
            Cloud.Actions.Touch(a);
            return a;
        }

        public async Task ActionDeleteByLegacyIdAsync(int legacyActionId, string x_Correlation_ID) => CloudRows.RemoveAction(CloudRows.ActionByLegacyId(legacyActionId));

        public async Task<PagedCollectionOfAction> ActionsForModuleGetPagedAsync(int moduleId, int skip, int take)
            => Table<Action>.Page<PagedCollectionOfAction>(Cloud.Actions.Where(a => a.Module_Id == moduleId), skip, take);

        public async Task<ICollection<int>> ActionGetDisctinctModuleGroupsAsync()
            => Cloud.Actions.All().Select(a => a.Module_Group).Distinct().OrderBy(g => g).ToList();
        #endregion Actions

        #region ActionPreviews
        /// <summary>The preview of the action; 404 naming the action when there is no such action, naming the preview when the action has none.</summary>
        public async Task<ActionPreview> ActionPreviewGetByLegacyIdAsync(int legacyactionId)
        {
            var preview = Cloud.ActionPreviews.Find(x => x.LegacyActionId == legacyactionId);
            if (preview != null)
                return preview;
            CloudRows.ActionByLegacyId(legacyactionId);
            throw ApiException.NotFound(nameof(ActionPreview), legacyactionId);
        }

        public async Task<ActionPreview> ActionPreviewGetByIdAsync(Guid actionId)
            => Cloud.ActionPreviews.Find(x => x.ActionGuid == actionId) ?? throw ApiException.NotFound(nameof(ActionPreview), actionId);

        public async Task<ActionPreview> ActionPreviewPostCreateAsync(Guid actionId, CreatePreviewRequest createActionPreview, string x_Correlation_ID)
        {
            var a = Cloud.Actions.Find(x => x.Guid == actionId) ?? throw ApiException.NotFound(nameof(Action), actionId);
            if (Cloud.ActionPreviews.Find(x => x.ActionGuid == actionId) != null)
                throw ApiException.Conflict(nameof(ActionPreview), actionId);
            return Cloud.ActionPreviews.Add(new ActionPreview
            {
                Guid = Guid.NewGuid(), ActionGuid = a.Guid, LegacyActionId = (int)(a.ID ?? 0), Created_By = createActionPreview.Created_By,
                Created_With = createActionPreview.Created_With, Data_Type = createActionPreview.Data_Type, Data = createActionPreview.Data
            });
        }

        public async Task<ActionPreview> ActionPreviewPutUpdateLegacyAsync(int legacyactionId, UpdatePreviewLegacyRequest updateActionPreview, string x_Correlation_ID)
        {
            var p = await ActionPreviewGetByLegacyIdAsync(legacyactionId);
            p.Created_By = updateActionPreview.Created_By;
            p.Created_With = updateActionPreview.Created_With;
            p.Data_Type = updateActionPreview.Data_Type;
            p.Data = updateActionPreview.Data;
            Cloud.ActionPreviews.Touch(p);
            return p;
        }

        public async Task ActionPreviewDeleteByLegacyIdAsync(int legacyactionId, string x_Correlation_ID)
        {
            if (Cloud.ActionPreviews.Remove(x => x.LegacyActionId == legacyactionId) == 0)
                throw ApiException.NotFound(nameof(ActionPreview), legacyactionId);
        }

        public async Task<PagedCollectionOfActionPreviewInfo> ActionPreviewInfosGetPagedAsync(IEnumerable<int> legacyIds, int skip, int take)
        {
            // An empty id list reaches the service as no filter at all, as a missing one does.
            var ids = legacyIds?.Distinct().ToList();
            var actions = ids == null || ids.Count == 0 ? Cloud.Actions.All() : ids.Select(id => Cloud.Actions.Find(a => a.ID == id)).Where(a => a != null).ToList();
            var infos = actions.Select(a =>
            {
                var p = Cloud.ActionPreviews.Find(x => x.ActionGuid == a.Guid);
                return new ActionPreviewInfo
                {
                    ActionGuid = a.Guid, LegacyActionId = (int)(a.ID ?? 0), HasPreview = p != null,
                    Data_Type = p?.Data_Type ?? a.Data_Type, Created_With = p?.Created_With ?? a.Created_With
                };
            });
            return Table<ActionPreviewInfo>.Page<PagedCollectionOfActionPreviewInfo>(infos, skip, take);
        }
        #endregion ActionPreviews

        #region UnBoundActions
        public async Task<PagedCollectionOfUnBoundAction> UnBoundActionsGetPagedAsync(int skip, int take)
            => Table<UnBoundAction>.Page<PagedCollectionOfUnBoundAction>(Cloud.UnBoundActions.All(), skip, take);

        public async Task<UnBoundAction> UnBoundActionGetByLegacyIdOnlyAsync(int legacyUnBoundActionId)
            => Cloud.UnBoundActions.Find(x => x.ID == legacyUnBoundActionId) ?? throw ApiException.NotFound(nameof(UnBoundAction), legacyUnBoundActionId);

        public async Task UnBoundActionsDeleteByLegacyIdAsync(int legacyUnBoundActionId, string x_Correlation_ID)
        {
            if (Cloud.UnBoundActions.Remove(x => x.ID == legacyUnBoundActionId) == 0)
                throw ApiException.NotFound(nameof(UnBoundAction), legacyUnBoundActionId);
        }

        public async Task<UnBoundAction> UnBoundActionsPostCreateLegacyAsync(CreateUnBoundActionLegacyRequest request, string x_Correlation_ID)
        {
            int id = CloudRows.NewLegacyId(Cloud.UnBoundActions, request.Legacy_UnBoundAction_Id, x => x.ID, nameof(UnBoundAction));
            return Cloud.UnBoundActions.Add(new UnBoundAction
            {
                Guid = Guid.NewGuid(), ID = id, Created_By = request.Created_By, Created_With = request.Created_With, Data_Type = request.Data_Type,
                Encoding = request.Encoding, Module_Id = request.Module_Id, Module_Group = request.Module_Group, State = request.State, Type = request.Type,
                Description = request.Description, ActionDate = request.ActionDate, Data = request.Data
            });
        }

        public async Task<UnBoundAction> UnBoundActionPutUpdateLegacyAsync(int legacyUnboundActionId, UpdateUnBoundActionLegacyRequest request, string x_Correlation_ID)
        {
            var u = await UnBoundActionGetByLegacyIdOnlyAsync(legacyUnboundActionId);
            u.Created_By = request.Created_By;
            u.Created_With = request.Created_With;
            u.Data_Type = request.Data_Type;
            u.Encoding = request.Encoding;
            u.Module_Id = request.Module_Id;
            u.Module_Group = request.Module_Group;
            u.State = request.State;
            u.Type = request.Type;
            u.Updated_By = request.Updated_By;
            u.Description = request.Description;
            u.ActionDate = request.ActionDate;
            if (request.Data != null) u.Data = request.Data;
            Cloud.UnBoundActions.Touch(u);
            return u;
        }
        #endregion UnBoundActions

        #region WSI
        public async Task<BesQueryReponse> WsiPostBesQueryRequestAsync(BesQueryRequest data, string x_Correlation_ID)
        {
            var wanted = data?.BackendSystemPatientIds;
            var types = data?.DataTypeCodes;
            var bes = Cloud.PatientMetadatas.Where(m => m.Context == CloudRows.WsiContext && m.Name == CloudRows.WsiBackEndSystemPatientId
                                                       && (wanted == null || wanted.Count == 0 || wanted.Contains(m.MetadataValue)));
            var result = new BesQueryReponse();
            foreach (var p in Cloud.Patients.Where(p => bes.Any(m => CloudRows.IsOf(m.PatientId, m.PatientGuid, p))))
            {
                int legacyPatientId = p.RepAnonID ?? 0;
                result.Results[legacyPatientId] = Cloud.Actions
                    .Where(a => a.PatientId == legacyPatientId
                                && (data?.StartDate == null || a.ActionDate >= data.StartDate) && (data?.EndDate == null || a.ActionDate <= data.EndDate)
                                && (types == null || types.Count == 0 || types.Contains(a.Data_Type)))
                    .Select(a => (int)(a.ID ?? 0)).ToList();
            }
            return result;
        }
        #endregion WSI

        #region Manufacturers
        public async Task<Manufacturer> ManufacturersGetByCodeAsync(int code)
            => Cloud.Manufacturers.Find(m => m.ManufacturerNumber == code) ?? throw ApiException.NotFound(nameof(Manufacturer), code);

        public async Task<Manufacturer> ManufacturersGetByIdAsync(Guid manufacturerGuid)
            => Cloud.Manufacturers.Find(m => m.Guid == manufacturerGuid) ?? throw ApiException.NotFound(nameof(Manufacturer), manufacturerGuid);

        public async Task<string[]> ManufacturerSetupsKeysGetByCodeAsync(int code)
            => Cloud.ManufacturerSetups.Where(s => s.ManufacturerCode == code).Select(s => s.Key).Distinct().ToArray();

        public async Task<PagedCollectionOfManufacturerSetup> ManufacturerSetupsGetPagedByManufacturerCodeAndKeysAsync(int code, IEnumerable<string> keys)
        {
            var wanted = keys?.ToList();
            var found = Cloud.ManufacturerSetups.Where(s => s.ManufacturerCode == code && (wanted == null || wanted.Count == 0 || wanted.Contains(s.Key)));
            return Table<ManufacturerSetup>.Page<PagedCollectionOfManufacturerSetup>(found, 0, Math.Max(found.Count, 1));
        }

        public async Task<PagedCollectionOfManufacturerSetup> ManufacturerSetupsFromCodePostCreateAsync(int code, CreateManufacturerSetupsRequest manufacturerSetups, string x_Correlation_ID)
        {
            var created = new List<ManufacturerSetup>();
            foreach (var s in manufacturerSetups?.ManufacturerSetups ?? new List<ManufacturerSetup>())
            {
                var row = new ManufacturerSetup { Guid = Guid.NewGuid(), ManufacturerCode = code, Key = s.Key, Data = s.Data };
                if (!Cloud.ManufacturerSetups.Replace(x => x.ManufacturerCode == code && x.Key == s.Key, row))
                    Cloud.ManufacturerSetups.Add(row);
                created.Add(row);
            }
            return Table<ManufacturerSetup>.Page<PagedCollectionOfManufacturerSetup>(created, 0, Math.Max(created.Count, 1));
        }

        public async Task ManufacturerSetupsDeleteByCodeAndKeyAsync(int code, string key, string x_Correlation_ID)
        {
            if (Cloud.ManufacturerSetups.Remove(s => s.ManufacturerCode == code && s.Key == key) == 0)
                throw ApiException.NotFound(nameof(ManufacturerSetup), code + "/" + key);
        }
        #endregion Manufacturers

        #region Users
        public async Task<UserAccount> UserAccountsGetSelfAsync()
        {
            var u = CloudRows.UserById(Cloud.SignedInUserGuid);
            return new UserAccount { Guid = u.Guid, LegacyId = u.LegacyId, Initials = u.Initials, FirstName = u.FirstName, LastName = u.LastName, RoleId = u.RoleId };
        }

        public async Task<UserRole> UserRoleGetByNoahRoleIdAsync(NoahRoleId noahRoleId)
            => Cloud.UserRoles.Find(r => r.NoahRoleId == noahRoleId) ?? throw ApiException.NotFound(nameof(UserRole), noahRoleId);

        public async Task<UserRole> UserRoleGetByLegacyIdAsync(int legacyUserAccountId)
        {
            var u = Cloud.UserAccounts.Find(x => x.LegacyId == legacyUserAccountId) ?? throw ApiException.NotFound("UserAccount", legacyUserAccountId);
            return await UserRoleGetByNoahRoleIdAsync(u.RoleId);
        }
        #endregion Users

        private static bool Matches(string wanted, string value) => string.IsNullOrEmpty(wanted) || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);

        private static Tuple<string, T> Tagged<T>(Table<T> table, T row) where T : class => Tuple.Create(table.ETag(row), row);
    }

    /// <summary>Lookups and cascades the direct client faces share: by legacy id or Guid, 404 when unknown.</summary>
    internal static class CloudRows
    {
        internal const string WsiContext = "Patient_data_WSI";
        internal const string WsiBackEndSystemPatientId = "BackEndSystemPatientId";

        internal static Patient PatientByLegacyId(int legacyId)
            => Cloud.Patients.Find(p => p.RepAnonID == legacyId) ?? throw ApiException.NotFound(nameof(Patient), legacyId);

        internal static Patient PatientById(Guid id)
            => Cloud.Patients.Find(p => p.Guid.Guid == id) ?? throw ApiException.NotFound(nameof(Patient), id);

        internal static Session SessionByLegacyId(int legacyId)
            => Cloud.Sessions.Find(s => s.ID == legacyId) ?? throw ApiException.NotFound(nameof(Session), legacyId);

        internal static Action ActionByLegacyId(int legacyId)
            => Cloud.Actions.Find(a => a.ID == legacyId) ?? throw ApiException.NotFound(nameof(Action), legacyId);

        internal static Tools.Public.Model.CompleteUserAccount UserById(Guid id)
            => Cloud.UserAccounts.Find(u => u.Guid == id) ?? throw ApiException.NotFound("UserAccount", id);

        internal static PatientSetup SetupOf(int legacyPatientId, int moduleId)
        {
            var p = PatientByLegacyId(legacyPatientId);
            return Cloud.PatientSetups.Find(s => IsOf(s.PatientId, s.PatientGuid, p) && s.ModuleId == moduleId)
                ?? throw ApiException.NotFound(nameof(PatientSetup), legacyPatientId + "/" + moduleId);
        }

        /// <summary>Whether a row that refers to a patient (by legacy id and/or Guid) refers to this one.</summary>
        internal static bool IsOf(int legacyPatientId, Guid patientGuid, Patient p)
            => (patientGuid != Guid.Empty && patientGuid == p.Guid.Guid) || (legacyPatientId != 0 && legacyPatientId == p.RepAnonID);

        /// <summary>The legacy id of a new row: the one asked for (409 when taken), else the table's next.</summary>
        internal static int NewLegacyId<T>(Table<T> table, int? asked, Func<T, long?> idOf, string resource) where T : class
        {
            if (asked is int id && id > 0)
            {
                if (table.Find(r => idOf(r) == id) != null)
                    throw ApiException.Conflict(resource, id);
                table.UseId(id);
                return id;
            }
            int next;
            do next = table.NextId(); while (table.Find(r => idOf(r) == next) != null);
            return next;
        }

        /// <summary>412 when an ETag is given and differs from the row's (surrounding quotes ignored).</summary>
        internal static void CheckETag<T>(Table<T> table, T row, string eTag, string resource, object key) where T : class
        {
            if (eTag != null && eTag.Trim('"') != (table.ETag(row) ?? "").Trim('"'))
                throw ApiException.PreconditionFailed(resource, key);
        }

        /// <summary>The action as the caller asked for it: a copy without the field groups it excludes.</summary>
        internal static Action Without(Action a, IEnumerable<ActionFieldGroup> excludeFields)
        {
            var excluded = excludeFields?.ToList();
            if (excluded == null || excluded.Count == 0)
                return a;
            var copy = Newtonsoft.Json.JsonConvert.DeserializeObject<Action>(Newtonsoft.Json.JsonConvert.SerializeObject(a));
            if (excluded.Contains(ActionFieldGroup.Data)) copy.Data = null;
            if (excluded.Contains(ActionFieldGroup.References)) copy.References = new List<int>();
            return copy;
        }

        internal static void RemoveAction(Action a)
        {
            Cloud.ActionPreviews.Remove(x => x.ActionGuid == a.Guid);
            Cloud.Actions.Remove(x => x == a);
        }

        internal static void RemoveSession(Session s)
        {
            foreach (var a in Cloud.Actions.Where(x => x.SessionId == s.ID))
                RemoveAction(a);
            Cloud.Sessions.Remove(x => x == s);
        }

        internal static void RemovePatient(Patient p)
        {
            int legacyId = p.RepAnonID ?? 0;
            Guid guid = p.Guid.Guid;
            foreach (var s in Cloud.Sessions.Where(x => IsOf(x.PatientId, x.PatientGuid, p)))
                RemoveSession(s);
            foreach (var a in Cloud.Actions.Where(x => legacyId != 0 && x.PatientId == legacyId))
                RemoveAction(a);
            Cloud.PatientSetups.Remove(x => IsOf(x.PatientId, x.PatientGuid, p));
            Cloud.PatientIdentifications.Remove(x => IsOf(x.PatientId, x.PatientGuid, p));
            Cloud.PatientMetadatas.Remove(x => IsOf(x.PatientId, x.PatientGuid, p));
            Cloud.PatientCategoryMembers.Remove(x => x.PatientGuid == guid || (legacyId != 0 && x.PatientId == legacyId));
            Cloud.PatientGroupMembers.Remove(x => x.PatientGuid == guid);
            Cloud.Patients.Remove(x => x == p);
        }
    }
}
