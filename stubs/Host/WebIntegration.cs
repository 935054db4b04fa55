// Stand-in for the host's web integration: the local web application's address and the web database callback it calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using NoahDataObjects;
using NoahSystemCS_SharedLib;
using PRIVEVEX.Noah.NoahDataInterfaces;

namespace NoahWebIntegration
{
    public static class LocalWebApplication
    {
        public static bool IsHttps { get; set; } = bool.TryParse(ConfigurationManager.AppSettings["LocalWebHttps"], out var https) && https;
        public static int Port { get; set; } = int.TryParse(ConfigurationManager.AppSettings["LocalWebPort"], out var port) ? port : (IsHttps ? 443 : 80);
    }

    public interface IWebDatabaseCallback
    {
        void HIPAALogAddRec(HIPAALogRec hlr);
        void InformNoahCloudOnChangeInBackendSystem(int inboxId, Noah4Patient noah4Patient, List<Noah4Action> actions, byte[] data);
        Noah4Patient GetNoah4Patient(int PatientID);
        Noah4Session[] GetNoah4SessionsForPatient(int PatientID);
        Noah4Action[] GetNoah4ActionsForSession(int SessionID);
        Noah4Action GetNoah4ActionFromID(int actionid);
        int[] GetActionRefsForAction(int actionid);
        Noah4PatientModuleSetupData[] GetPatientModuleSetupData(int PatientID);
        Noah4PatientIdentification[] GetPatientIdentifications(int PatientID);
        Noah4PatientComment[] GetPatientComments(int PatientID);
        Noah4User GetUser(int userID);
        Noah4User[] GetUsers();
        void PutUser(Noah4User user);
        void PutActionRefsForAction(int actionId, int[] refActionIds);
        void DeletePatient(int patientId);
        void PutPatientModuleSetupData(Noah4PatientModuleSetupData noah4PatientModuleSetupData);
        void PutPatientComment(Noah4PatientComment noah4PatientComment);
        void PutPatientIdentification(Noah4PatientIdentification noah4PatientIdentification);
        Dictionary<int, List<int>> WSIBesQuery(DateTime? startDate, DateTime? endDate, int[] dataTypeCodes, string[] backendSystemPatientId);
        int UpdatePatientId(string oldBesPid, string besPid);
        int UpdatePatientIdBackEndSystemPatientId(int patientId, string besPid);
        int PutNoah4Patient(Noah4Patient patient);
        int GetUserIdFromUserInitials(string initials);
        Noah4Action PutNoah4Action(Noah4Action action);
        Noah4Session GetPutNoah4Session(Noah4Session session);
        int GetPatientIdByBackEndSystemPatientId(string bespid);
        int[] GetPatientIdsByPatientFirstLastName(string firstname, string lastname);
        bool IsAutoNumberingEnabled { get; }
        int GetPatientIDByPatientNo(string patientno);
        Noah4PatientData GetPatientData(Noah4PatientData patientData);
        void PutPatientData(Noah4PatientData patientData);
        List<Noah4CategoryReference> GetCategoryReferencesBypatientId(int patientId);
        Noah4Category GetCategoryByID(int categoryId);
        Noah4Category[] GetCategories();
        int PutCategory(Noah4Category noah4Category);
        void PutCategoryReference(Noah4CategoryReference noah4CategoryReference);
        string GetPatientNoFromBespid(string bespId);
        void FireGPDPEvent(DatabaseNotification Event);
    }
}
