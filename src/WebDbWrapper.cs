/*
 * Bridges a synchronous callback interface to asynchronous data manager methods: each callback
 * hands its arguments to exactly one data manager call and blocks until that call ends. Calls that
 * return a value go through Run<T> with a fallback value chosen per member; void calls go through
 * Run, which has no fallback. Both start the call on a thread-pool thread with Task.Run and wait
 * for it, so failures arrive as an AggregateException. ThrowAsNoahHttpException picks which
 * exception to surface, and only Run<T> turns a 404 into its fallback. The only state is the data
 * manager reference set by the constructor.
 */
using PRIVEVEX.Noah.CommonUtil;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using NoahDatabaseCoreCloud.Model;
using NoahDataObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using PRIVEVEX.Noah.NoahDataInterfaces;
using PRIVEVEX.Noah.Cloud.Common.Public.Model;
using NoahDatabaseCoreCloud.Helpers;
using Noah.Cloud.App.Tools.Public.Model;

namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// Adapter that serves the web-integration callback interface: each callback runs one call of
    /// the data manager. A not-found answer gives the callback's "nothing" value (null, 0 or an
    /// empty array); any other API error reaches the caller as a NoahHttpException, and any other
    /// error as it is.
    /// </summary>
    public class WebDbWrapper : NoahWebIntegration.IWebDatabaseCallback, IDisposable
    {
        /// <summary>
        /// Assigned only in the constructor and never checked for null. A null here makes each call
        /// fail inside its task with a NullReferenceException, which is then rethrown as it is.
        /// </summary>
        private CloudDataManager m_DataManager = null;

        /// <summary>
        /// Readonly and set to false at declaration; no code assigns it elsewhere.
        /// </summary>
        private readonly bool isInitializing = false;

        /// <summary>
        /// Keeps the data manager; the client id and secret are not stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WebDbWrapper(CloudDataManager dbm, string clientId, string clientSecret)
        {
            m_DataManager = dbm;
        }

        /// <summary>
        /// The wrapper owns nothing: the data manager is disposed by whoever created it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }

        /// <summary>
        /// Runs one data manager call; a not-found answer gives notFound, any other API error is
        /// thrown as a NoahHttpException, and any other error as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private T Run<T>(Func<Task<T>> call, T notFound)
        {
            try
            {
                // Result blocks this thread and wraps any failure of the call, even a single one,
                // in an AggregateException, which is why only that type is caught here.
                return Task.Run(call).Result;
            }
            catch (AggregateException ex)
            {
                try
                {
                    // This helper always ends in a throw. The catch below keeps only a
                    // NoahHttpException whose StatusCode is 404; any other exception leaves the
                    // method from here.
                    ThrowAsNoahHttpException(ex);
                }
                catch (NoahHttpException http) when (http.StatusCode == 404)
                {
                    // Example: GetUser(7) where the API answers 404 with an ApiException. The
                    // converter throws NoahHttpException(404, message), the filter matches, and
                    // GetUser returns null. A 500 answer is not caught and reaches the caller.
                    return notFound;
                }
                throw;
            }
        }

        /// <summary>
        /// Runs one data manager call that answers nothing; every API error, a not-found one too,
        /// is thrown as a NoahHttpException, and any other error as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Run(Func<Task> call)
        {
            try
            {
                // Wait also wraps failures in an AggregateException. There is no fallback here, so
                // a 404 on a void call, such as DeletePatient for a missing patient, reaches the
                // caller as a NoahHttpException.
                Task.Run(call).Wait();
            }
            catch (AggregateException ex)
            {
                ThrowAsNoahHttpException(ex);
                throw;
            }
        }

        /// <summary>
        /// Throws the NoahHttpException the failed call holds, or the one its API exception
        /// becomes; any other error is rethrown as it is.
        /// </summary>
        private static void ThrowAsNoahHttpException(AggregateException ex)
        {
            // A NoahHttpException anywhere in the flattened tree wins. Otherwise the first inner
            // exception of the flattened aggregate goes to the converter, which maps either API
            // exception type to a NoahHttpException with its status code and rethrows anything
            // else with its stack trace kept. Example: an aggregate holding an aggregate holding a
            // KeyNotFoundException flattens to that KeyNotFoundException, which is rethrown
            // unchanged.
            SwaggerToNoahHttpExceptionConverter.ConvertAndThrow(AggregateExFilter.NoahHttpExFilter(ex) ?? ex.Flatten().InnerException);
        }

        #region HIPAA Log Recording

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HIPAALogAddRec(HIPAALogRec hlr)
        {
            // Void call: every failure, a 404 included, is thrown to the caller.
            Run(() => m_DataManager.HIPAALogAddRecAsync(hlr));
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InformNoahCloudOnChangeInBackendSystem(int inboxId, NoahSystemCS_SharedLib.Noah4Patient noah4Patient, List<NoahSystemCS_SharedLib.Noah4Action> actions, byte[] data)
        {
            Run(() => m_DataManager.InformNoahCloudOnChangeInBackendSystemAsync(inboxId, noah4Patient, actions, data));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Patient GetNoah4Patient(int PatientID)
        {
            // The fallback is null, so a caller sees a missing patient as a null result.
            return Run(() => m_DataManager.GetNoah4PatientAsync(PatientID), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Session[] GetNoah4SessionsForPatient(int PatientID)
        {
            // A new empty array is built on every call. On a 404 callers get an empty array rather
            // than null, and no fallback instance is shared between calls.
            return Run(() => m_DataManager.GetNoah4SessionsForPatientAsync(PatientID), new NoahSystemCS_SharedLib.Noah4Session[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Action[] GetNoah4ActionsForSession(int SessionID)
        {
            return Run(() => m_DataManager.GetNoah4ActionsForSessionAsync(SessionID), new NoahSystemCS_SharedLib.Noah4Action[0]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Action GetNoah4ActionFromID(int actionid)
        {
            return Run(() => m_DataManager.GetNoah4ActionFromIDAsync(actionid), null);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int[] GetActionRefsForAction(int actionid)
        {
            return Run(() => m_DataManager.GetActionRefsForActionAsync(actionid), new int[0]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientModuleSetupData[] GetPatientModuleSetupData(int PatientID)
        {
            return Run(() => m_DataManager.GetPatientModuleSetupDataAsync(PatientID), new NoahSystemCS_SharedLib.Noah4PatientModuleSetupData[0]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientIdentification[] GetPatientIdentifications(int PatientID)
        {
            return Run(() => m_DataManager.GetPatientIdentificationsAsync(PatientID), new NoahSystemCS_SharedLib.Noah4PatientIdentification[0]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientComment[] GetPatientComments(int PatientID)
        {
            return Run(() => m_DataManager.GetPatientCommentsAsync(PatientID), new NoahSystemCS_SharedLib.Noah4PatientComment[0]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4User GetUser(int userID)
        {
            return Run(() => m_DataManager.GetUserAsync(userID), null);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4User[] GetUsers()
        {
            // The fallback is an empty array, so "no users" and "not found" look the same to the
            // caller.
            return Run(() => m_DataManager.GetUsersAsync(), new NoahSystemCS_SharedLib.Noah4User[0]);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUser(NoahSystemCS_SharedLib.Noah4User user)
        {
            Run(() => m_DataManager.PutUserAsync(user));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutActionRefsForAction(int actionId, int[] refActionIds)
        {
            // refActionIds is passed through unchanged. Unlike the Put methods that return a
            // value, a 404 here is thrown.
            Run(() => m_DataManager.PutActionRefsForActionAsync(actionId, refActionIds));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeletePatient(int patientId)
        {
            Run(() => m_DataManager.DeletePatientAsync(patientId));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientModuleSetupData(NoahSystemCS_SharedLib.Noah4PatientModuleSetupData noah4PatientModuleSetupData)
        {
            Run(() => m_DataManager.PutPatientModuleSetupDataAsync(noah4PatientModuleSetupData));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientComment(NoahSystemCS_SharedLib.Noah4PatientComment noah4PatientComment)
        {
            Run(() => m_DataManager.PutPatientCommentAsync(noah4PatientComment));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientIdentification(NoahSystemCS_SharedLib.Noah4PatientIdentification noah4PatientIdentification)
        {
            Run(() => m_DataManager.PutPatientIdentificationAsync(noah4PatientIdentification));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<int, List<int>> WSIBesQuery(DateTime? startDate, DateTime? endDate, int[] dataTypeCodes, string[] backendSystemPatientId)
        {
            // On a 404 a new empty dictionary is returned, so callers can enumerate the result
            // without a null check.
            return Run(() => m_DataManager.WSIBesQueryAsync(startDate, endDate, dataTypeCodes, backendSystemPatientId), new Dictionary<int, List<int>>());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int UpdatePatientId(string oldBesPid, string besPid)
        {
            // The fallback is 0 on a 404, which callers cannot tell apart from a call that itself
            // returns 0.
            return Run(() => m_DataManager.UpdatePatientIdAsync(oldBesPid, besPid), 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int UpdatePatientIdBackEndSystemPatientId(int patientId, string besPid)
        {
            return Run(() => m_DataManager.UpdatePatientIdBackEndSystemPatientIdAsync(patientId, besPid), 0);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PutNoah4Patient(NoahSystemCS_SharedLib.Noah4Patient patient)
        {
            // Even this write returns the fallback 0 instead of throwing when the API answers 404;
            // other failures are thrown.
            return Run(() => m_DataManager.PutNoah4PatientAsync(patient), 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetUserIdFromUserInitials(string initials)
        {
            return Run(() => m_DataManager.GetUserIdFromUserInitialsAsync(initials), 0);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Action PutNoah4Action(NoahSystemCS_SharedLib.Noah4Action action)
        {
            // A 404 on this write gives null, not an exception.
            return Run(() => m_DataManager.PutNoah4ActionAsync(action), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Session GetPutNoah4Session(NoahSystemCS_SharedLib.Noah4Session session)
        {
            return Run(() => m_DataManager.GetPutNoah4SessionAsync(session), null);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetPatientIdByBackEndSystemPatientId(string bespid)
        {
            // The async lambda awaits the patient lookup and then reads RepAnonID.Value inside the
            // task. A 404 from the lookup gives 0. A null patient or a null RepAnonID fails inside
            // the task with an exception that is not a NoahHttpException, so it is rethrown as it
            // is.
            return Run(async () => (await m_DataManager.GetPatientByBackEndSystemPatientIdAsync(bespid)).RepAnonID.Value, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int[] GetPatientIdsByPatientFirstLastName(string firstname, string lastname)
        {
            return Run(() => m_DataManager.GetPatientIdsByPatientFirstLastNameAsync(firstname, lastname), new int[0]);
        }

        public bool IsAutoNumberingEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Asks the data manager on every get; a 404 reads as false.
                return Run(() => m_DataManager.IsAutoNumberingEnabledAsync(), false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetPatientIDByPatientNo(string patientno)
        {
            return Run(() => m_DataManager.GetPatientIDByPatientNoAsync(patientno), 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4PatientData GetPatientData(NoahSystemCS_SharedLib.Noah4PatientData patientData)
        {
            return Run(() => m_DataManager.GetPatientDataAsync(patientData), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientData(NoahSystemCS_SharedLib.Noah4PatientData patientData)
        {
            Run(() => m_DataManager.PutPatientDataAsync(patientData));
        }

        #region CategoryReference Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<NoahSystemCS_SharedLib.Noah4CategoryReference> GetCategoryReferencesBypatientId(int patientId)
        {
            // A new empty list is returned on a 404.
            return Run(() => m_DataManager.GetCategoryReferencesBypatientIdAsync(patientId), new List<NoahSystemCS_SharedLib.Noah4CategoryReference>());
        }

        #endregion

        #region Categories
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Category GetCategoryByID(int categoryId)
        {
            return Run(() => m_DataManager.GetCategoryByIDAsync(categoryId), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoahSystemCS_SharedLib.Noah4Category[] GetCategories()
        {
            return Run(() => m_DataManager.GetCategoriesAsync(), new NoahSystemCS_SharedLib.Noah4Category[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PutCategory(NoahSystemCS_SharedLib.Noah4Category noah4Category)
        {
            return Run(() => m_DataManager.PutCategoryAsync(noah4Category), 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutCategoryReference(NoahSystemCS_SharedLib.Noah4CategoryReference noah4CategoryReference)
        {
            Run(() => m_DataManager.PutCategoryReferenceAsync(noah4CategoryReference));
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPatientNoFromBespid(string bespId)
        {
            // Same lookup as GetPatientIdByBackEndSystemPatientId, but it reads PatientNo. A 404
            // gives null, while a null patient throws a NullReferenceException from inside the
            // task.
            return Run(async () => (await m_DataManager.GetPatientByBackEndSystemPatientIdAsync(bespId)).PatientNo, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireGPDPEvent(DatabaseNotification Event)
        {
            // Void call: every failure, a 404 included, reaches the caller.
            Run(() => m_DataManager.FireGPDPEventAsync(Event));
        }
    }
}
