// Stand-in for the cloud content-management access classes: app settings, event subscriptions, patient metadata and group memberships.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.Common.Public.Model;

namespace Noah.Cloud.App.ApiClient.Api
{
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message) : base("HTTP " + errorCode + ": " + message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }

        internal static ApiException NotFound(string resource, object key) => new ApiException(404, resource + " " + key + " was not found");
        internal static ApiException Conflict(string resource, object key) => new ApiException(409, resource + " " + key + " already exists");
        internal static ApiException BadRequest(string message) => new ApiException(400, message);
    }

    public class PatientGuidReference
    {
        public Guid Guid { get; set; }
        public long? Id { get; set; }
        public KeyFilters KeyFilters { get; set; }

        public static PatientGuidReference Get(Guid guid, KeyFilters keyFilters = null)
        {
            var p = Cloud.Patients.Find(x => x.Guid.Guid == guid) ?? throw ApiException.NotFound(nameof(Patient), guid);
            return new PatientGuidReference { Guid = guid, Id = p.RepAnonID, KeyFilters = keyFilters };
        }
    }

    public class PatientGroupGuidReference
    {
        public Guid Guid { get; set; }

        public static PatientGroupGuidReference Get(Guid guid)
        {
            if (Cloud.PatientGroups.Find(x => x.Guid.Guid == guid) == null)
                throw ApiException.NotFound(nameof(PatientGroup), guid);
            return new PatientGroupGuidReference { Guid = guid };
        }
    }

    public static class PatientCmAccess
    {
        public static KeyFilters PatientKeyFilters => new KeyFilters { TenantId = Cloud.TenantId };
        public static KeyFilters sPatientKeyFilters => PatientKeyFilters;

        public static async Task<List<EventSubscription>> UpdateEventSubscriptionAsync(EventSubscription subscription)
        {
            var old = Cloud.EventSubscriptions.Find(s => s.Guid.Guid == subscription.Guid.Guid) ?? throw ApiException.NotFound(nameof(EventSubscription), subscription.Guid.Guid);
            Cloud.EventSubscriptions.Replace(s => s == old, Copy(subscription, old.Guid));
            return Cloud.EventSubscriptions.All();
        }

        public static async Task<EventSubscription> AddEventSubscriptionAsync(EventSubscription subscription)
            => Cloud.EventSubscriptions.Add(Copy(subscription, Guid.NewGuid()));

        private static EventSubscription Copy(EventSubscription s, EntityGuid guid) => new EventSubscription
        {
            Guid = guid,
            DisplayName = s.DisplayName,
            CallbackUrl = s.CallbackUrl,
            AuthenticationValue = s.AuthenticationValue,
            IncludedEventTypes = (s.IncludedEventTypes ?? new List<NamedEntity>()).ToList(),
            ExcludedEventTypes = (s.ExcludedEventTypes ?? new List<NamedEntity>()).ToList()
        };

        public static async Task<AppSetting> SetAppSettingAsync(AppSetting setting)
        {
            if (string.IsNullOrWhiteSpace(setting.Name))
                throw ApiException.BadRequest("An app setting needs a name");
            var row = new AppSetting { Category = setting.Category, Name = setting.Name, Value = setting.Value, KeyFilters = setting.KeyFilters };
            if (!Cloud.AppSettings.Replace(a => a.Category == setting.Category && a.Name == setting.Name, row))
                Cloud.AppSettings.Add(row);
            return row;
        }

        public static async Task<List<AppSetting>> GetAllAppSettingsAsync(string key, KeyFilters keyFilters)
        {
            var found = Cloud.AppSettings.Where(a => a.Name == key && Matches(a.KeyFilters, keyFilters));
            if (found.Count == 0)
                throw ApiException.NotFound(nameof(AppSetting), key);
            return found;
        }

        // A filter value that is given must equal the setting's; values not given match anything.
        private static bool Matches(KeyFilters of, KeyFilters filter)
            => filter == null
               || ((filter.TenantId == null || filter.TenantId == of?.TenantId)
                   && (filter.UserId == null || filter.UserId == of?.UserId)
                   && (filter.PatientId == null || filter.PatientId == of?.PatientId));

        public static async Task RemoveAppSettingAsync(AppSetting setting)
        {
            if (Cloud.AppSettings.Remove(a => a.Category == setting.Category && a.Name == setting.Name) == 0)
                throw ApiException.NotFound(nameof(AppSetting), setting.Category + "/" + setting.Name);
        }

        public static async Task<List<Metadata>> GetTenantMetadataAsyncAsync() => Cloud.TenantMetadatas.All();
    }

    public static class PatientsCmAccess
    {
        public static async Task<PatientMetadata> UpdatePatientMetadataAsync(int patientId, string context, string name, PatientMetadata metadata, string[] relatedTypes)
        {
            var old = Cloud.PatientMetadatas.Find(m => m.PatientId == patientId && m.Context == context && m.Name == name)
                ?? throw ApiException.NotFound(nameof(PatientMetadata), patientId + "/" + context + "/" + name);
            var row = new PatientMetadata
            {
                Guid = old.Guid, PatientId = old.PatientId, PatientGuid = old.PatientGuid, ModuleId = metadata.ModuleId,
                Context = context, Name = name, MetadataValue = metadata.MetadataValue, Timestamp = metadata.Timestamp
            };
            Cloud.PatientMetadatas.Replace(m => m == old, row);
            return row;
        }

        public static async Task<PatientMetadata> AddPatientMetadataAsync(PatientMetadata metadata, params string[] relatedTypes)
        {
            var patient = Cloud.Patients.Find(p => p.RepAnonID == metadata.PatientId) ?? throw ApiException.NotFound(nameof(Patient), metadata.PatientId);
            if (Cloud.PatientMetadatas.Find(m => m.PatientId == metadata.PatientId && m.Context == metadata.Context && m.Name == metadata.Name) != null)
                throw ApiException.Conflict(nameof(PatientMetadata), metadata.PatientId + "/" + metadata.Context + "/" + metadata.Name);
            return Cloud.PatientMetadatas.Add(new PatientMetadata
            {
                Guid = Guid.NewGuid(), PatientId = metadata.PatientId, PatientGuid = patient.Guid.Guid, ModuleId = metadata.ModuleId,
                Context = metadata.Context, Name = metadata.Name, MetadataValue = metadata.MetadataValue, Timestamp = metadata.Timestamp
            });
        }

        public static async Task AddPatientPatientGroupsRefMemberAsync(PatientGuidReference patient, PatientGroupGuidReference group, string entity, string relation)
            => AddMember(patient.Guid, group.Guid, entity, relation);

        /// <summary>Adds each patient to the group at the same position.</summary>
        public static async Task AddPatientPatientGroupsRefMemberAsync(long[] patientIds, PatientGroupGuidReference[] groups, string entity, string relation)
        {
            if (patientIds.Length != groups.Length)
                throw ApiException.BadRequest("Every patient needs its group: " + patientIds.Length + " patients, " + groups.Length + " groups");
            for (int i = 0; i < patientIds.Length; i++)
            {
                long id = patientIds[i];
                var patient = Cloud.Patients.Find(p => p.RepAnonID == id) ?? throw ApiException.NotFound(nameof(Patient), id);
                AddMember(patient.Guid.Guid, groups[i].Guid, entity, relation);
            }
        }

        public static async Task RemovePatientPatientGroupsRefMemberAsync(PatientGuidReference patient, PatientGroupGuidReference group, string entity, string relation)
        {
            CheckRelation(entity, relation);
            if (Cloud.PatientGroupMembers.Remove(m => m.PatientGuid == patient.Guid && m.PatientGroupGuid == group.Guid) == 0)
                throw ApiException.NotFound(nameof(PatientPatientGroup), patient.Guid + "/" + group.Guid);
        }

        private static void AddMember(Guid patient, Guid group, string entity, string relation)
        {
            CheckRelation(entity, relation);
            if (Cloud.Patients.Find(p => p.Guid.Guid == patient) == null)
                throw ApiException.NotFound(nameof(Patient), patient);
            if (Cloud.PatientGroups.Find(g => g.Guid.Guid == group) == null)
                throw ApiException.NotFound(nameof(PatientGroup), group);
            if (Cloud.PatientGroupMembers.Find(m => m.PatientGuid == patient && m.PatientGroupGuid == group) == null)
                Cloud.PatientGroupMembers.Add(new PatientPatientGroup { PatientGuid = patient, PatientGroupGuid = group });
        }

        // The only reference this service keeps from a patient is the "members" list of a patient group.
        private static void CheckRelation(string entity, string relation)
        {
            if (entity != nameof(PatientGroup) || relation != "members")
                throw ApiException.BadRequest("Unknown reference " + entity + "." + relation);
        }
    }

    public static class PatientGroupsCmAccess
    {
        public static async Task<List<PatientGroup>> LoadSummariesAsync() => Cloud.PatientGroups.All();

        public static async Task<List<PatientGroup>> GetUserPatientGroupsAsync(Guid userGuid)
        {
            if (Cloud.UserAccounts.Find(u => u.Guid == userGuid) == null)
                throw ApiException.NotFound("UserAccount", userGuid);
            var groupGuids = Cloud.PatientGroupUsers.Where(m => m.UserAccountGuid == userGuid).Select(m => m.PatientGroupGuid).ToHashSet();
            return Cloud.PatientGroups.Where(g => groupGuids.Contains(g.Guid.Guid));
        }
    }

    public static class AppReleaseCmAccess
    {
        /// <summary>The manufacturers as the service holds them; this stand-in always reads them afresh.</summary>
        public static async Task<List<NoahGlobalObjects.Manufacturer>> GetManufacturersAsync(bool forceReload)
            => Cloud.Manufacturers.All().Select(m => new NoahGlobalObjects.Manufacturer { Guid = m.Guid, Code = m.ManufacturerNumber, Name = m.Name }).ToList();
    }

    public static class PatientAccess
    {
        /// <summary>The groups that have as member the patient whose field (Guid.Guid or RepAnonID) has the given value.</summary>
        public static async Task<List<PatientGroup>> GetPatientsMembersOfPatientGroupsAsync(string value, string field)
        {
            Func<Patient, bool> match = field switch
            {
                "Guid.Guid" or "Guid" => p => string.Equals(p.Guid.Guid.ToString(), value, StringComparison.OrdinalIgnoreCase),
                nameof(Patient.RepAnonID) => p => Convert.ToString(p.RepAnonID) == value,
                _ => throw ApiException.BadRequest("Unknown patient field " + field)
            };
            var patientGuids = Cloud.Patients.Where(match).Select(p => p.Guid.Guid).ToHashSet();
            var groupGuids = Cloud.PatientGroupMembers.Where(m => patientGuids.Contains(m.PatientGuid)).Select(m => m.PatientGroupGuid).ToHashSet();
            return Cloud.PatientGroups.Where(g => groupGuids.Contains(g.Guid.Guid));
        }
    }
}

namespace Noah.Cloud.App.Tools.ApiClient.Api
{
    public class PatientMetadatasController { }

    public class PatientRelatedController { }
}
