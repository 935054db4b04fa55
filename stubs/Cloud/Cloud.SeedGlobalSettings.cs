// Stand-in for what the cloud service itself states: version, global settings, blob limits, portals, categories, protocols, global files, field requirements.
using System;
using System.Collections.Generic;
using Noah.Cloud.App.Public.Model;

namespace Noah.Cloud.App.ApiClient
{
    internal static partial class Cloud
    {
        internal static VersionInfo VersionInfo;
        internal static int GlobalSettingsVersion;
        internal static NoahBlobSizeLimits BlobSizeLimits;
        internal static readonly List<PortalInfo> PortalInfos = new List<PortalInfo>();
        internal static readonly List<ActionCategory> ActionCategories = new List<ActionCategory>();
        internal static readonly List<ModuleCategory> ModuleCategories = new List<ModuleCategory>();
        internal static readonly List<NoahProtocol> Protocols = new List<NoahProtocol>();
        internal static readonly List<NoahGlobalFiles> GlobalFiles = new List<NoahGlobalFiles>();

        /// <summary>The signed-in user's access to the tenant's data.</summary>
        internal static CurrentDataAccess CurrentDataAccess;

        static partial void SeedGlobalSettings()
        {
            VersionInfo = new VersionInfo { Major = 4, Minor = 12, Patch = 3, PreRelease = null, BuildMetaData = "20250611.2", EnvironmentName = "Local" };
            GlobalSettingsVersion = 27;
            BlobSizeLimits = new NoahBlobSizeLimits { MaxActionDataSize = 16 * 1024 * 1024, MaxPreviewDataSize = 512 * 1024, MaxSetupDataSize = 1024 * 1024 };

            PortalInfos.Add(new PortalInfo { Name = "Clinic portal", Url = "https://portal.clinic.example/" });
            PortalInfos.Add(new PortalInfo { Name = "Administration", Url = "https://admin.clinic.example/" });

            foreach (var (code, name) in new[] { (1, "Audiometry"), (2, "Fitting"), (3, "Measurement"), (4, "Counselling"), (5, "Document") })
                ActionCategories.Add(new ActionCategory { Guid = Guid.NewGuid(), Code = code, Name = name });

            foreach (var (code, name) in new[] { (1, "Audiometric"), (2, "Fitting"), (3, "Real ear measurement"), (4, "Office"), (5, "Tinnitus") })
                ModuleCategories.Add(new ModuleCategory { Guid = Guid.NewGuid(), Code = code, Name = name });

            foreach (var (name, version) in new[] { ("Audiogram", "2.0"), ("Tympanogram", "1.1"), ("Fitting session", "3.0"), ("Journal entry", "1.0") })
                Protocols.Add(new NoahProtocol { Guid = Guid.NewGuid(), Name = name, Version = version });

            foreach (var (type, file, version) in new[]
            {
                (NoahGlobalFilesType.Manufacturers, "manufacturers-1.8.xml", "1.8"), (NoahGlobalFilesType.Manufacturers, "manufacturers-1.10.xml", "1.10"),
                (NoahGlobalFilesType.DataTypes, "datatypes-2.3.xml", "2.3"), (NoahGlobalFilesType.Modules, "modules-5.0.xml", "5.0")
            })
                GlobalFiles.Add(new NoahGlobalFiles { Guid = Guid.NewGuid(), FileType = type, Version = version, Url = "https://files.clinic.example/global/" + file });

            foreach (var (field, required) in new[] { ("FirstName", true), ("LastName", true), ("BirthDate", false), ("PatientNo", false), ("Gender", false) })
                PatientFieldRequirements.Add(new PatientFieldRequirements { Guid = Guid.NewGuid(), FieldName = field, IsRequired = required });

            CurrentDataAccess = new CurrentDataAccess { UserAccountGuid = SignedInUserGuid };
        }
    }
}
