// Stand-in for the cloud service's paged collections: one page type per resource, each a PagedCollection of its items.
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Public.Model.Events;
using Noah.Cloud.App.Tools.Public.Model;
using Noah.Cloud.Common.Public.Model;
using Action = Noah.Cloud.App.Public.Model.Action;

namespace Noah.Cloud.App.Public.Model
{
    public partial class PagedCollectionOfPatient : PagedCollection<Patient> { }
    public partial class PagedCollectionOfSession : PagedCollection<Session> { }
    public partial class PagedCollectionOfPatientIdentification : PagedCollection<PatientIdentification> { }
    public partial class PagedCollectionOfPatientMetadata : PagedCollection<PatientMetadata> { }
    public partial class PagedCollectionOfPatientDuplicates : PagedCollection<PatientDuplicates> { }
    public partial class PagedCollectionOfPatientFieldRequirements : PagedCollection<PatientFieldRequirements> { }
    public partial class PagedCollectionOfPatientCategory : PagedCollection<PatientCategory> { }
    public partial class PagedCollectionOfPatientPatientCategory : PagedCollection<PatientPatientCategory> { }
    public partial class PagedCollectionOfPatientGroup : PagedCollection<PatientGroup> { }
    public partial class PagedCollectionOfPatientPatientGroup : PagedCollection<PatientPatientGroup> { }
    public partial class PagedCollectionOfUserAccountPatientGroup : PagedCollection<UserAccountPatientGroup> { }
    public partial class PagedCollectionOfUserRole : PagedCollection<UserRole> { }
    public partial class PagedCollectionOfManufacturer : PagedCollection<Manufacturer> { }
    public partial class PagedCollectionOfManufacturerSetup : PagedCollection<ManufacturerSetup> { }
    public partial class PagedCollectionOfActionCategory : PagedCollection<ActionCategory> { }
    public partial class PagedCollectionOfModuleCategory : PagedCollection<ModuleCategory> { }
    public partial class PagedCollectionOfNoahProtocol : PagedCollection<NoahProtocol> { }
    public partial class PagedCollectionOfEventSubscription : PagedCollection<EventSubscription> { }
}

namespace Noah.Cloud.App.ApiClient
{
    public partial class PagedCollectionOfAction : PagedCollection<Action> { }
    public partial class PagedCollectionOfPatientSetup : PagedCollection<PatientSetup> { }
    public partial class PagedCollectionOfNoahDataType : PagedCollection<NoahDataTypeInfo> { }
    public partial class PagedCollectionOfActionPreviewInfo : PagedCollection<ActionPreviewInfo> { }
    public partial class PagedCollectionOfUnBoundAction : PagedCollection<UnBoundAction> { }
}

namespace Noah.Cloud.App.Tools.ApiClient
{
    public partial class PagedCollectionOfAction : PagedCollection<Action> { }
    public partial class PagedCollectionOfPatientSetup : PagedCollection<PatientSetup> { }
    public partial class PagedCollectionOfCompleteUserAccount : PagedCollection<CompleteUserAccount> { }
}
