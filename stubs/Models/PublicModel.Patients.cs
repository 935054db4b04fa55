// Stand-in for the cloud service's patient models: patients, sessions, setups, identifications, metadata and their requests.
using System;
using System.Collections.Generic;
using Noah.Cloud.Common.Public.Model;

namespace Noah.Cloud.App.Public.Model
{
    public enum PatientFieldGroup { Header, Metadata, Identifications, Categories, Groups }

    public partial class Patient
    {
        public EntityGuid Guid { get; set; }
        public int? RepAnonID { get; set; }
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public int Gender { get; set; }
    }

    public partial class CreatePatientRequest
    {
        public int? RepAnonID { get; set; }
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public int Gender { get; set; }
    }

    public partial class UpdatePatientRequest
    {
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public int Gender { get; set; }
    }

    public partial class UpdatePatientLegacyRequest
    {
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public int Gender { get; set; }
    }

    public partial class PatientsFilter
    {
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public partial class PatientDuplicates
    {
        public List<Patient> Patients { get; set; } = new List<Patient>();
    }

    public partial class DuplicatePatientRequest
    {
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
    }

    public partial class DuplicatePatientResponse
    {
        public int TotalCount { get; set; }
        public List<PatientDuplicates> Duplicates { get; set; } = new List<PatientDuplicates>();
    }

    public partial class PatientFieldRequirements
    {
        public Guid Guid { get; set; }
        public string FieldName { get; set; }
        public bool IsRequired { get; set; }
    }

    public partial class UpdatePatientFieldRequirementsRequest
    {
        public string FieldName { get; set; }
        public bool IsRequired { get; set; }
    }

    public partial class Session
    {
        public Guid Guid { get; set; }
        public int? ID { get; set; }
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public DateTime SessionDate { get; set; }
    }

    public partial class CreateSessionLegacyRequest
    {
        public DateTime SessionDate { get; set; }
    }

    public partial class PatientSetup
    {
        public Guid Guid { get; set; }
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public int ModuleId { get; set; }
        public int ModuleGroup { get; set; }
        public string Data { get; set; }
    }

    public partial class CreatePatientSetupLegacyRequest
    {
        public int ModuleId { get; set; }
        public int ModuleGroup { get; set; }
        public string Data { get; set; }
    }

    public partial class UpdatePatientSetupLegacyRequest
    {
        public int ModuleGroup { get; set; }
        public string Data { get; set; }
    }

    public partial class PatientIdentification
    {
        public Guid Guid { get; set; }
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public int ManufacturerCode { get; set; }
        public string Identification { get; set; }
    }

    public partial class CreatePatientIdentificationRequest
    {
        public int ManufacturerCode { get; set; }
        public string Identification { get; set; }
    }

    public partial class PatientMetadata
    {
        public Guid Guid { get; set; }
        public int PatientId { get; set; }
        public Guid PatientGuid { get; set; }
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public partial class CreatePatientMetadataRequest
    {
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public partial class UpdatePatientMetadataRequest
    {
        public int ModuleId { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string MetadataValue { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public partial class PatientCategory
    {
        public Guid Guid { get; set; }
        public int? FieldTech_ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public partial class CreatePatientCategoryRequest
    {
        public int? FieldTech_ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public partial class UpdatePatientCategoryRequest
    {
        public int? FieldTech_ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public partial class PatientPatientCategory
    {
        public Guid PatientCategoryGuid { get; set; }
        public Guid PatientGuid { get; set; }
        public int? PatientId { get; set; }
    }

    public partial class PatientGroup
    {
        public EntityGuid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public partial class PatientPatientGroup
    {
        public Guid PatientGroupGuid { get; set; }
        public Guid PatientGuid { get; set; }
    }

    public partial class UserAccountPatientGroup
    {
        public Guid PatientGroupGuid { get; set; }
        public Guid UserAccountGuid { get; set; }
    }

    public partial class UpdatePatientGroupsPatientMembersAllRequest
    {
        public List<Guid> PatientGroupIds { get; set; } = new List<Guid>();
    }

    public partial class BesQueryRequest
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public List<int> DataTypeCodes { get; set; } = new List<int>();
        public List<string> BackendSystemPatientIds { get; set; } = new List<string>();
    }

    public partial class BesQueryReponse
    {
        public Dictionary<int, List<int>> Results { get; set; } = new Dictionary<int, List<int>>();
    }
}
