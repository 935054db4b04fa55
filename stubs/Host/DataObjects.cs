// Stand-in for the host's data objects: group memberships, HIPAA log records, apps and the HTTP error it understands.
using System;

namespace NoahDataObjects
{
    public class UserPatientGroup
    {
        public UserPatientGroup(Noah.Cloud.App.Public.Model.PatientGroup patientGroup, Noah.Cloud.App.Tools.Public.Model.CompleteUserAccount user)
        {
            PatientGroup = patientGroup;
            User = user;
        }

        public Noah.Cloud.App.Public.Model.PatientGroup PatientGroup { get; set; }
        public Noah.Cloud.App.Tools.Public.Model.CompleteUserAccount User { get; set; }
    }

    public class PatientPatientGroup
    {
        public PatientPatientGroup(Noah.Cloud.App.Public.Model.Patient patient, Noah.Cloud.App.Public.Model.PatientGroup patientGroup)
        {
            Patient = patient;
            PatientGroup = patientGroup;
        }

        public Noah.Cloud.App.Public.Model.Patient Patient { get; set; }
        public Noah.Cloud.App.Public.Model.PatientGroup PatientGroup { get; set; }
    }

    public class HIPAALogRec
    {
        public int UserID { get; set; }
        public int PatientID { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class NoahHttpException : Exception
    {
        public NoahHttpException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class NoahESApp
    {
        public string Name { get; set; }
    }
}
