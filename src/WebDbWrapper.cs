using PRIVEVEX.Noah.CommonUtil;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using NoahDatabaseCoreCloud.Model;
using NoahDataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PRIVEVEX.Noah.NoahDataInterfaces;
using PRIVEVEX.Noah.Cloud.Common.Public.Model;
using NoahDatabaseCoreCloud.Helpers;
using Noah.Cloud.App.Tools.Public.Model;

namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// Adapter that serves the web-integration callback interface; every member shown here is an
    /// empty body or returns a fixed default, so callers get null, 0 or true without any data being
    /// read or written.
    /// </summary>
    public class WebDbWrapper : NoahWebIntegration.IWebDatabaseCallback, IDisposable
    {
        private CloudDataManager m_DataManager = null;

        /// <summary>
        /// Readonly and set to false at declaration; no code shown assigns it elsewhere.
        /// </summary>
        private readonly bool isInitializing = false;

        /// <summary>
        /// The client id and secret are accepted but not stored; the body leaves m_DataManager at
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebDbWrapper(CloudDataManager dbm, string clientId, string clientSecret)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }

        #region HIPAA Log Recording

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HIPAALogAddRec(HIPAALogRec hlr)
        {
        }

        #endregion

        /// <summary>
        /// Has an empty body, so the patient, actions and data passed in have no effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InformNoahCloudOnChangeInBackendSystem(int inboxId, NoahSystemCS_SharedLib.Noah4Patient noah4Patient, List<NoahSystemCS_SharedLib.Noah4Action> actions, byte[] data)
        {
        }

        /// <summary>
        /// Returns null for every id, so callers must treat null as "no patient".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Patient GetNoah4Patient(int PatientID)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty array; callers that iterate must check for null first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Session[] GetNoah4SessionsForPatient(int PatientID)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Action[] GetNoah4ActionsForSession(int SessionID)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Action GetNoah4ActionFromID(int actionid)
        {
            return null;
        }


        /// <summary>
        /// Returns null rather than an empty array, even for an action with no references.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int[] GetActionRefsForAction(int actionid)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientModuleSetupData[] GetPatientModuleSetupData(int PatientID)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientIdentification[] GetPatientIdentifications(int PatientID)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientComment[] GetPatientComments(int PatientID)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4User GetUser(int userID)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4User[] GetUsers()
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUser(NoahSystemCS_SharedLib.Noah4User user)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutActionRefsForAction(int actionId, int[] refActionIds)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeletePatient(int patientId)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientModuleSetupData(NoahSystemCS_SharedLib.Noah4PatientModuleSetupData noah4PatientModuleSetupData)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientComment(NoahSystemCS_SharedLib.Noah4PatientComment noah4PatientComment)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientIdentification(NoahSystemCS_SharedLib.Noah4PatientIdentification noah4PatientIdentification)
        {
        }

        /// <summary>
        /// Returns null regardless of the date range, type codes or patient ids given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<int, List<int>> WSIBesQuery(DateTime? startDate, DateTime? endDate, int[] dataTypeCodes, string[] backendSystemPatientId)
        {
            return null;
        }
        /// <summary>
        /// Returns 0 for any pair of ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int UpdatePatientId(string oldBesPid, string besPid)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int UpdatePatientIdBackEndSystemPatientId(int patientId, string besPid)
        {
            return 0;
        }


        /// <summary>
        /// Returns 0 whatever patient is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PutNoah4Patient(NoahSystemCS_SharedLib.Noah4Patient patient)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetUserIdFromUserInitials(string initials)
        {
            return 0;
        }



        /// <summary>
        /// Returns null, not the action that was passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Action PutNoah4Action(NoahSystemCS_SharedLib.Noah4Action action)
        {
            return null;
        }

        /// <summary>
        /// Returns null, so no session object comes back from this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Session GetPutNoah4Session(NoahSystemCS_SharedLib.Noah4Session session)
        {
            return null;
        }



        /// <summary>
        /// Returns 0 for any backend id, including null or an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetPatientIdByBackEndSystemPatientId(string bespid)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int[] GetPatientIdsByPatientFirstLastName(string firstname, string lastname)
        {
            return null;
        }

        /// <summary>
        /// Always reports true; no configuration is read.
        /// </summary>
        public bool IsAutoNumberingEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns 0 for any patient number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetPatientIDByPatientNo(string patientno)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientData GetPatientData(NoahSystemCS_SharedLib.Noah4PatientData patientData)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientData(NoahSystemCS_SharedLib.Noah4PatientData patientData)
        {
        }

        #region CategoryReference Methods

        /// <summary>
        /// Returns null, not an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<NoahSystemCS_SharedLib.Noah4CategoryReference> GetCategoryReferencesBypatientId(int patientId)
        {
            return null;
        }

        #endregion

        #region Categories
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Category GetCategoryByID(int categoryId)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Category[] GetCategories()
        {
            return null;
        }

        /// <summary>
        /// Returns 0 for any category.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PutCategory(NoahSystemCS_SharedLib.Noah4Category noah4Category)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutCategoryReference(NoahSystemCS_SharedLib.Noah4CategoryReference noah4CategoryReference)
        {
        }
        #endregion

        /// <summary>
        /// Returns null for any backend id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPatientNoFromBespid(string bespId)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireGPDPEvent(DatabaseNotification Event)
        {
        }
    }
}
