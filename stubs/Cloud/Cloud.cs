// Stand-in for the cloud service: the one in-memory tenant of this process, behind every API client face.
using System;
using System.Collections.Generic;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.Public.Model;
using Action = Noah.Cloud.App.Public.Model.Action;
using AppSetting = Noah.Cloud.Common.Public.Model.AppSetting;

namespace Noah.Cloud.App.ApiClient
{
    internal static partial class Cloud
    {
        internal static Guid TenantId;

        internal static readonly Table<Patient> Patients = new Table<Patient>();
        internal static readonly Table<Session> Sessions = new Table<Session>();
        internal static readonly Table<Action> Actions = new Table<Action>();
        internal static readonly Table<ActionPreview> ActionPreviews = new Table<ActionPreview>();
        internal static readonly Table<UnBoundAction> UnBoundActions = new Table<UnBoundAction>();
        internal static readonly Table<PatientSetup> PatientSetups = new Table<PatientSetup>();
        internal static readonly Table<PatientIdentification> PatientIdentifications = new Table<PatientIdentification>();
        internal static readonly Table<PatientMetadata> PatientMetadatas = new Table<PatientMetadata>();
        internal static readonly Table<UserMetadata> UserMetadatas = new Table<UserMetadata>();
        internal static readonly Table<Metadata> TenantMetadatas = new Table<Metadata>();
        internal static readonly Table<CompleteUserAccount> UserAccounts = new Table<CompleteUserAccount>();
        internal static readonly Table<UserRole> UserRoles = new Table<UserRole>();
        internal static readonly Table<PatientCategory> PatientCategories = new Table<PatientCategory>();
        internal static readonly Table<PatientPatientCategory> PatientCategoryMembers = new Table<PatientPatientCategory>();
        internal static readonly Table<PatientGroup> PatientGroups = new Table<PatientGroup>();
        internal static readonly Table<PatientPatientGroup> PatientGroupMembers = new Table<PatientPatientGroup>();
        internal static readonly Table<UserAccountPatientGroup> PatientGroupUsers = new Table<UserAccountPatientGroup>();
        internal static readonly Table<Manufacturer> Manufacturers = new Table<Manufacturer>();
        internal static readonly Table<ManufacturerSetup> ManufacturerSetups = new Table<ManufacturerSetup>();
        internal static readonly Table<PatientFieldRequirements> PatientFieldRequirements = new Table<PatientFieldRequirements>();
        internal static readonly Table<EventSubscription> EventSubscriptions = new Table<EventSubscription>();
        internal static readonly Table<ActivityLogRecord> ActivityLogs = new Table<ActivityLogRecord>();
        internal static readonly Table<ConnectedApp> ConnectedApps = new Table<ConnectedApp>();
        internal static readonly Table<ExternalEventRequest> ExternalEvents = new Table<ExternalEventRequest>();
        internal static readonly Table<ExternalNoahClientEventRequest> ExternalClientEvents = new Table<ExternalNoahClientEventRequest>();
        internal static readonly Table<AppSetting> AppSettings = new Table<AppSetting>();
        internal static readonly Table<NoahDataTypeInfo> DataTypes = new Table<NoahDataTypeInfo>();

        static Cloud()
        {
            SeedReferenceData();
            SeedGlobalSettings();
        }

        /// <summary>What a real tenant already holds: manufacturers, data types, groups, users and roles.</summary>
        static partial void SeedReferenceData();

        /// <summary>What the service itself states: version, global settings version, blob limits, portal infos, categories, protocols, global files, field requirements, data access.</summary>
        static partial void SeedGlobalSettings();
    }
}
