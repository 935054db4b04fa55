// Stand-in for the host's shared library: the Noah 4 record types, portal infos and blob size limits.
using System;
using System.Collections.Generic;

namespace NoahSystemCS_SharedLib
{
    public class Noah4Patient
    {
        public int PatientID { get; set; }
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public int Gender { get; set; }
    }

    public class Noah4Session
    {
        public int SessionID { get; set; }
        public int PatientID { get; set; }
        public DateTime SessionDate { get; set; }
    }

    public class Noah4Action
    {
        public int ActionID { get; set; }
        public int SessionID { get; set; }
        public int PatientID { get; set; }
        public int ModuleID { get; set; }
        public short DataTypeCode { get; set; }
        public short DataFmtStd { get; set; }
        public string Description { get; set; }
        public DateTime ActionDate { get; set; }
        public byte[] PublicData { get; set; }
        public int[] RefActionIds { get; set; }
    }

    public class Noah4PatientModuleSetupData
    {
        public int PatientID { get; set; }
        public int ModuleID { get; set; }
        public byte[] Data { get; set; }
    }

    public class Noah4PatientIdentification
    {
        public int PatientID { get; set; }
        public int ManufacturerCode { get; set; }
        public string Identification { get; set; }
    }

    public class Noah4PatientComment
    {
        public int PatientID { get; set; }
        public string Comment { get; set; }
        public DateTime CreateDate { get; set; }
    }

    public class Noah4User
    {
        public int UserID { get; set; }
        public string Initials { get; set; }
        public string Name { get; set; }
    }

    public class Noah4Category
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Noah4CategoryReference
    {
        public int CategoryID { get; set; }
        public int PatientID { get; set; }
    }

    public class Noah4PatientData
    {
        public int PatientID { get; set; }
        public int ModuleID { get; set; }
        public string Context { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class Noah4PatientGroup
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Noah4UserPatientGroup
    {
        public Guid User { get; set; }
        public Guid PatientGroup { get; set; }
    }

    public class Noah4PatientPatientGroup
    {
        public Guid Patient { get; set; }
        public Guid PatientGroup { get; set; }
    }

    public class Noah4PatientPatientGroups : List<Noah4PatientPatientGroup>
    {
    }

    public class PortalInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace NoahSystemCS_SharedLib.DatabaseSharedClasses
{
    public class DatabaseBlobs
    {
        public int MaxActionDataSize { get; set; }
        public int MaxPreviewDataSize { get; set; }
        public int MaxSetupDataSize { get; set; }
    }
}
