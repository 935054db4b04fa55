// Stand-in for the cloud service's tenant models: users and roles, metadata, manufacturers, logs, events, apps and service info.
using System;
using System.Collections.Generic;
using Noah.Cloud.Common.Public.Model;

namespace Noah.Cloud.App.Public.Model
{
    public enum NoahRoleId { User = 1, Administrator = 2, ReadOnly = 3 }

    public partial class UserAccount
    {
        public Guid Guid { get; set; }
        public int LegacyId { get; set; }
        public string Initials { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public NoahRoleId RoleId { get; set; }
    }

    public partial class UserRole
    {
        public Guid Guid { get; set; }
        public NoahRoleId NoahRoleId { get; set; }
        public string Name { get; set; }
    }

    public partial class UserMetadata
    {
        public Guid Guid { get; set; }
        public Guid UserGuid { get; set; }
        public int LegacyId { get; set; }
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
    }

    public partial class CreateUserMetadataRequest
    {
        public int LegacyId { get; set; }
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
    }

    public partial class UpdateUserMetadataRequest
    {
        public int LegacyId { get; set; }
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
    }

    public partial class Metadata
    {
        public EntityGuid Guid { get; set; }
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
        public string MetadataType { get; set; }
    }

    public partial class CreateMetadataRequest
    {
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
        public string MetadataType { get; set; }
    }

    public partial class UpdateMetadataRequest
    {
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
        public string MetadataType { get; set; }
    }

    public partial class Manufacturer
    {
        public Guid Guid { get; set; }
        public int ManufacturerNumber { get; set; }
        public string Name { get; set; }
    }

    public partial class ManufacturerSetup
    {
        public Guid Guid { get; set; }
        public int ManufacturerCode { get; set; }
        public string Key { get; set; }
        public string Data { get; set; }
    }

    public partial class CreateManufacturerSetupsRequest
    {
        public List<ManufacturerSetup> ManufacturerSetups { get; set; } = new List<ManufacturerSetup>();
    }

    public partial class CreateActivityLogRequest
    {
        public int UserId { get; set; }
        public int PatientId { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public partial class ActivityLogRecord
    {
        public Guid Guid { get; set; }
        public int UserId { get; set; }
        public int PatientId { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public partial class ExternalEventRequest
    {
        public string EventType { get; set; }
        public int PatientId { get; set; }
        public string Data { get; set; }
    }

    public partial class ConnectedApp
    {
        public Guid AppInstanceId { get; set; }
        public string AppVersion { get; set; }
        public Guid SessionId { get; set; }
        public DateTime SessionExpiresAt { get; set; }
        public string PatientName { get; set; }
        public string PatientID { get; set; }
        public DateTime LastAccess { get; set; }
    }

    public partial class ConnectedAppsResponse
    {
        public List<ConnectedApp> ConnectedApps { get; set; } = new List<ConnectedApp>();
    }

    public partial class CurrentDataAccess
    {
        public Guid TenantId { get; set; }
        public Guid UserAccountGuid { get; set; }
    }

    public enum NoahGlobalFilesType { Manufacturers, DataTypes, Modules }

    public partial class NoahGlobalFiles
    {
        public Guid Guid { get; set; }
        public NoahGlobalFilesType FileType { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
    }

    public partial class VersionInfo
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }
        public string PreRelease { get; set; }
        public string BuildMetaData { get; set; }
        public string EnvironmentName { get; set; }
    }

    public partial class NoahBlobSizeLimits
    {
        public int MaxActionDataSize { get; set; }
        public int MaxPreviewDataSize { get; set; }
        public int MaxSetupDataSize { get; set; }
    }

    public partial class PortalInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
