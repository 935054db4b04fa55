/*
 * Runs one pass over the cloud data path. It connects a data manager, wraps it in the callbacks
 * object and prints the version, blob limits and event subscription that the manager loaded at
 * start. It then stores two patients, each with a new session and an audiogram action, and reads
 * each one back. After that it does the same for a user, a category membership and a
 * back-end-system id, which it also queries. The using blocks unwind inward out, so the callbacks
 * object is disposed before the manager.
 */
using System;
using System.Linq;
using System.Text;
using NoahDatabaseCoreCloud;
using NoahSystemCS_SharedLib;

namespace Example
{
    /// <summary>
    /// The host's part: connects to the cloud, stores data through the web-integration callbacks
    /// and prints what they read back.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The manager's constructor blocks until the version, blob limits and subscription are
            // loaded, so the properties printed below are already set. A fresh tenant Guid is made
            // on every run.
            using (var manager = new CloudDataManager("https://localhost/api", "https://localhost/connect/token", "example-client", "example-secret", "noah.api noah.tools", Guid.NewGuid()))
            using (var callbacks = new WebDbWrapper(manager, "example-client", "example-secret"))
            {
                var version = manager.CloudVersionInfo;
                Console.WriteLine($"Cloud version: {version.Major}.{version.Minor}.{version.Patch} ({version.EnvironmentName})");
                var blobs = manager.DatabaseBlobSizes;
                Console.WriteLine($"Blob limits: action data {blobs.MaxActionDataSize}, preview {blobs.MaxPreviewDataSize}, setup {blobs.MaxSetupDataSize}");
                Console.WriteLine($"Event subscription: {manager.EventSubscriptionGuid}");

                // Each tuple holds the names, the patient number and the audiogram XML that
                // becomes the action's public data as UTF-8 bytes.
                foreach (var (first, last, no, audiogram) in new[] { ("Anna", "Berg", "P-100", "<audiogram><point hz=\"1000\" db=\"25\"/></audiogram>"), ("Carl", "Dahl", "P-200", "<audiogram><point hz=\"2000\" db=\"40\"/></audiogram>") })
                {
                    // The patient, session and action ids are left at their default 0, so each put
                    // stores a new record. The returned patient id and session id tie the next
                    // record to the one before.
                    int patientId = callbacks.PutNoah4Patient(new Noah4Patient { FirstName = first, LastName = last, PatientNo = no, BirthDate = new DateTime(1970, 5, 1) });
                    var session = callbacks.GetPutNoah4Session(new Noah4Session { PatientID = patientId, SessionDate = DateTime.Today });
                    callbacks.PutNoah4Action(new Noah4Action { PatientID = patientId, SessionID = session.SessionID, ModuleID = 1, DataTypeCode = 1, DataFmtStd = 500, Description = "Audiogram", ActionDate = DateTime.Now, PublicData = Encoding.UTF8.GetBytes(audiogram) });

                    var patient = callbacks.GetNoah4Patient(patientId);
                    Console.WriteLine($"Patient {patient.PatientID}: {patient.FirstName} {patient.LastName} ({patient.PatientNo})");
                    foreach (var s in callbacks.GetNoah4SessionsForPatient(patientId))
                        Console.WriteLine($"  Session {s.SessionID} of {s.SessionDate:yyyy-MM-dd}");
                    // The session's actions are listed as headers, and each one is read again by
                    // its id so that the printed public data comes from the full record.
                    foreach (var header in callbacks.GetNoah4ActionsForSession(session.SessionID))
                    {
                        var stored = callbacks.GetNoah4ActionFromID(header.ActionID);
                        Console.WriteLine($"  Action {stored.ActionID} ({stored.Description}, data type {stored.DataTypeCode}): {Encoding.UTF8.GetString(stored.PublicData)}");
                    }
                }

                // User id 42 is set by the caller, and the put creates the user only when no user
                // has that legacy id. The lookup by initials then gives that id back, or 0 when no
                // user matches.
                callbacks.PutUser(new Noah4User { UserID = 42, Initials = "EF", Name = "Eva Falk" });
                var user = callbacks.GetUser(callbacks.GetUserIdFromUserInitials("EF"));
                Console.WriteLine($"User {user.UserID}: {user.Name} ({user.Initials})");

                // The patient number leads back to the first patient stored in the loop; a number
                // with no match would give 0.
                int anna = callbacks.GetPatientIDByPatientNo("P-100");
                int categoryId = callbacks.PutCategory(new Noah4Category { Name = "Tinnitus", Description = "Patients with tinnitus" });
                callbacks.PutCategoryReference(new Noah4CategoryReference { CategoryID = categoryId, PatientID = anna });
                foreach (var reference in callbacks.GetCategoryReferencesBypatientId(anna))
                    Console.WriteLine($"Patient {reference.PatientID} is in category {reference.CategoryID}: {callbacks.GetCategoryByID(reference.CategoryID).Name}");

                // The back-end-system id is stored as patient metadata and then resolved both
                // ways, to the patient id and to the patient number.
                callbacks.UpdatePatientIdBackEndSystemPatientId(anna, "BES-7");
                Console.WriteLine($"Back-end-system id BES-7: patient {callbacks.GetPatientIdByBackEndSystemPatientId("BES-7")}, number {callbacks.GetPatientNoFromBespid("BES-7")}");
                // The query asks for actions from today on, with no end date, of data type 1, for
                // the patient with back-end-system id BES-7. Each result maps a patient id to its
                // action ids.
                foreach (var hit in callbacks.WSIBesQuery(DateTime.Today, null, new[] { 1 }, new[] { "BES-7" }))
                    Console.WriteLine($"WSI query: patient {hit.Key} has actions {string.Join(", ", hit.Value)}");
            }
        }
    }
}
