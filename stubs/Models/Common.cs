// Stand-in for the cloud service's common models: app settings, named entities, entity ids and version info.
using System;

namespace Noah.Cloud.Common.Public.Model
{
    public struct EntityGuid
    {
        public EntityGuid(Guid guid) { Guid = guid; }
        public Guid Guid { get; set; }
        public static implicit operator Guid(EntityGuid id) => id.Guid;
        public static implicit operator EntityGuid(Guid guid) => new EntityGuid(guid);
        public override string ToString() => Guid.ToString();
    }

    public partial class NamedEntity
    {
        public string Name { get; set; }
    }

    public partial class KeyFilters
    {
        public Guid? TenantId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? PatientId { get; set; }
    }

    public partial class AppSetting
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public KeyFilters KeyFilters { get; set; }
    }

    public partial class CloudVersionInfo
    {
        public const int GLOBOB_VERSION = 1;
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }
        public string PreRelease { get; set; }
        public string BuildMetaData { get; set; }
        public string EnvironmentName { get; set; }
    }

    public partial class DataTablesPostModel
    {
        public partial class ColumnData
        {
            public string Data { get; set; }
            public string Name { get; set; }
        }
    }
}
