// Stand-in for the cloud service's model namespaces the library imports: enums, advanced search, medicals, metadata.
using System;

namespace Noah.Cloud.App.Public.Model.Enums
{
    public enum NoahDataType
    {
        APPLICATION_EVENT, ACTION, PATIENT, SESSION, USER, ACTION_NOTE, PATIENT_GROUP, PATIENT_TO_PATIENTGROUP
    }
}

namespace Noah.Cloud.App.Public.Model.AdvancedSearch
{
    public partial class AdvancedSearchInput
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PatientNo { get; set; }
    }
}

namespace Noah.Cloud.App.Public.Model.Medicals
{
    internal static class MedicalsNamespace { }
}

namespace Noah.Cloud.App.Public.Model.MetaData
{
    internal static class MetaDataNamespace { }
}
