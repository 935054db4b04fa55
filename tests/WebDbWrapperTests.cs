/*
 * Drives the WebDbWrapper callbacks over a CloudDataManager and checks each group of legacy Noah4
 * calls against the test cloud. The groups are patients, sessions, actions, references, setups,
 * identifications, comments, patient data, users, categories, back-end system ids, WSI queries,
 * auto numbering, logs and events. xUnit builds a new instance for every test, so each test gets
 * its own manager from the field initializer, the wrapper built over it in the constructor, and
 * Dispose to release it. NewPatient and NewAction create records through the wrapper itself, with
 * random parts so tests do not collide.
 */
using System;
using System.Linq;
using System.Text;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using NoahDataObjects;
using NoahSystemCS_SharedLib;
using PRIVEVEX.Noah.NoahDataInterfaces;
using Xunit;

namespace NoahDatabaseCoreCloud.Tests
{
    /// <summary>The callbacks as the host joins them: a WebDbWrapper over a CloudDataManager.</summary>
    public sealed class WebDbWrapperTests : IDisposable
    {
        /// <summary>
        /// The tests also read this manager's TransportCache and ApiClient directly, to check what
        /// the wrapper calls changed.
        /// </summary>
        private readonly CloudDataManager manager = TestCloud.NewManager();
        private readonly WebDbWrapper db;

        public WebDbWrapperTests()
        {
            // The wrapper wraps the same manager the tests inspect, so both views see one cache
            // and one client.
            db = new WebDbWrapper(manager, "id", "secret");
        }

        public void Dispose()
        {
            manager.Dispose();
        }

        /// <summary>
        /// A Guid suffix on the last name and a random patient number keep patients distinct across
        /// tests. The result is the id that PutNoah4Patient returns.
        /// </summary>
        private int NewPatient(string no = null)
        {
            return db.PutNoah4Patient(new Noah4Patient { FirstName = "Ina", LastName = "Holm" + Guid.NewGuid(), PatientNo = no ?? Guid.NewGuid().ToString() });
        }

        /// <summary>
        /// Creates a patient, a session dated today and one action of data type 3 with two bytes of
        /// public data. The session is handed back through the out parameter so callers can query
        /// by its id.
        /// </summary>
        private Noah4Action NewAction(out Noah4Session session)
        {
            int patientId = NewPatient();
            session = db.GetPutNoah4Session(new Noah4Session { PatientID = patientId, SessionDate = DateTime.Today });
            return db.PutNoah4Action(new Noah4Action { PatientID = patientId, SessionID = session.SessionID, ModuleID = 1, DataTypeCode = 3, DataFmtStd = 1, ActionDate = DateTime.Today, PublicData = new byte[] { 7, 8 } });
        }

        [Fact]
        public void Patients()
        {
            var no = Guid.NewGuid().ToString();
            int id = NewPatient(no);
            var patient = db.GetNoah4Patient(id);
            patient.FirstName = "Irma";
            // Putting an existing patient returns the same id instead of creating a new patient.
            Assert.Equal(id, db.PutNoah4Patient(patient));
            Assert.Equal("Irma", db.GetNoah4Patient(id).FirstName);
            Assert.Equal(id, db.GetPatientIDByPatientNo(no));
            // An empty patient number matches no patient and gives 0, not an exception.
            Assert.Equal(0, db.GetPatientIDByPatientNo(""));
            Assert.Equal(new[] { id }, db.GetPatientIdsByPatientFirstLastName("Irma", patient.LastName));

            // After deletion the patient is gone from reads and from both lookups, and the
            // transport cache keeps it under DeletedPatients by id.
            db.DeletePatient(id);
            Assert.Null(db.GetNoah4Patient(id));
            Assert.NotNull(manager.TransportCache.DeletedPatients.Get(id));
            Assert.Equal(0, db.GetPatientIDByPatientNo(no));
            Assert.Empty(db.GetPatientIdsByPatientFirstLastName("Irma", patient.LastName));
        }

        [Fact]
        public void Sessions()
        {
            int patientId = NewPatient();
            var session = db.GetPutNoah4Session(new Noah4Session { PatientID = patientId, SessionDate = new DateTime(2020, 2, 2) });
            // A session passed with only its id is read back rather than created, so the stored
            // date comes back.
            Assert.Equal(new DateTime(2020, 2, 2), db.GetPutNoah4Session(new Noah4Session { SessionID = session.SessionID }).SessionDate);
            Assert.Equal(session.SessionID, db.GetNoah4SessionsForPatient(patientId).Single().SessionID);
            // An unknown patient id gives an empty list.
            Assert.Empty(db.GetNoah4SessionsForPatient(int.MaxValue));
        }

        [Fact]
        public void Actions()
        {
            var action = NewAction(out var session);
            // The two bytes written at creation come back unchanged as PublicData.
            Assert.Equal(new byte[] { 7, 8 }, db.GetNoah4ActionFromID(action.ActionID).PublicData);
            Assert.Equal(action.ActionID, db.GetNoah4ActionsForSession(session.SessionID).Single().ActionID);

            action.Description = "changed";
            db.PutNoah4Action(action);
            Assert.Equal("changed", db.GetNoah4ActionsForSession(session.SessionID).Single().Description);

            // An action in the XML data format is stored and read back as XML whose root is still
            // the element written.
            var xml = db.PutNoah4Action(new Noah4Action { PatientID = action.PatientID, SessionID = session.SessionID, ModuleID = 1, DataTypeCode = 1, DataFmtStd = Helpers.PublicDataConverter.XmlDataFmt, PublicData = Encoding.UTF8.GetBytes("<a/>") });
            Assert.Contains(db.GetNoah4ActionsForSession(session.SessionID), a => a.ActionID == xml.ActionID);
            Assert.Equal("a", XmlRootName(db.GetNoah4ActionFromID(xml.ActionID).PublicData));
            // Reading an unknown action id returns an action object rather than null, and its data
            // type is 101.
            Assert.Equal(101, db.GetNoah4ActionFromID(int.MaxValue).DataTypeCode);
            // An unknown data type code makes the put fail with KeyNotFoundException instead of
            // storing the action.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => db.PutNoah4Action(new Noah4Action { PatientID = action.PatientID, SessionID = session.SessionID, DataTypeCode = 77, DataFmtStd = 1, PublicData = new byte[1] }));
        }

        private static string XmlRootName(byte[] data)
        {
            // Parses the bytes with the converter's own XML reader and returns the root element's
            // local name.
            return Helpers.PublicDataConverter.GetXDocument(data).Root.Name.LocalName;
        }

        [Fact]
        public void References()
        {
            var first = NewAction(out _);
            var second = NewAction(out _);
            // References run one way: the second action points at the first, and the first gets no
            // reference back.
            db.PutActionRefsForAction(second.ActionID, new[] { first.ActionID });
            Assert.Equal(new[] { first.ActionID }, db.GetActionRefsForAction(second.ActionID));
            Assert.Empty(db.GetActionRefsForAction(first.ActionID));
            // Putting references for an unknown action surfaces the cloud's 404 as a
            // NoahHttpException.
            Assert.Equal(404, Assert.Throws<NoahHttpException>(() => db.PutActionRefsForAction(int.MaxValue, new int[0])).StatusCode);
        }

        [Fact]
        public void Setups()
        {
            int patientId = NewPatient();
            // A second put for the same patient and module replaces the setup data, leaving one
            // entry with the latest bytes.
            db.PutPatientModuleSetupData(new Noah4PatientModuleSetupData { PatientID = patientId, ModuleID = 4, Data = new byte[] { 1 } });
            db.PutPatientModuleSetupData(new Noah4PatientModuleSetupData { PatientID = patientId, ModuleID = 4, Data = new byte[] { 2 } });
            Assert.Equal(new byte[] { 2 }, db.GetPatientModuleSetupData(patientId).Single().Data);
            Assert.Empty(db.GetPatientModuleSetupData(int.MaxValue));
        }

        [Fact]
        public void Identifications()
        {
            int patientId = NewPatient();
            // Identifications are stored per patient with their manufacturer code. An unknown
            // patient gives an empty list.
            db.PutPatientIdentification(new Noah4PatientIdentification { PatientID = patientId, ManufacturerCode = 2, Identification = "SN-1" });
            Assert.Equal("SN-1", db.GetPatientIdentifications(patientId).Single().Identification);
            Assert.Empty(db.GetPatientIdentifications(int.MaxValue));
        }

        [Fact]
        public void Comments()
        {
            int patientId = NewPatient();
            // Comments add up rather than replacing each other, and they come back in the order
            // they were put.
            db.PutPatientComment(new Noah4PatientComment { PatientID = patientId, Comment = "first" });
            db.PutPatientComment(new Noah4PatientComment { PatientID = patientId, Comment = "second" });
            Assert.Equal(new[] { "first", "second" }, db.GetPatientComments(patientId).Select(c => c.Comment));
            Assert.Empty(db.GetPatientComments(int.MaxValue));
        }

        [Fact]
        public void PatientData()
        {
            int patientId = NewPatient();
            // Patient data is keyed by patient, context and name. A second put under the same key
            // overwrites the value, and a name never written reads as null.
            db.PutPatientData(new Noah4PatientData { PatientID = patientId, Context = "Hobby", Name = "Music", Data = "piano" });
            db.PutPatientData(new Noah4PatientData { PatientID = patientId, Context = "Hobby", Name = "Music", Data = "violin" });
            Assert.Equal("violin", db.GetPatientData(new Noah4PatientData { PatientID = patientId, Context = "Hobby", Name = "Music" }).Data);
            Assert.Null(db.GetPatientData(new Noah4PatientData { PatientID = patientId, Context = "Hobby", Name = "Chess" }));
        }

        [Fact]
        public void Users()
        {
            // A random id of 5000 or more and random initials keep this user from colliding with
            // users created elsewhere.
            int userId = 5000 + new Random().Next(100000);
            var initials = Guid.NewGuid().ToString("N").Substring(0, 6);
            db.PutUser(new Noah4User { UserID = userId, Initials = initials, Name = "Ola Nord" });
            Assert.Equal("Ola Nord", db.GetUser(userId).Name);
            Assert.Equal(userId, db.GetUserIdFromUserInitials(initials));
            Assert.Contains(db.GetUsers(), u => u.UserID == userId);
            // Unknown users give null, and unknown initials give 0.
            Assert.Null(db.GetUser(int.MaxValue));
            Assert.Equal(0, db.GetUserIdFromUserInitials("no such initials"));
        }

        [Fact]
        public void Categories()
        {
            int patientId = NewPatient();
            int categoryId = db.PutCategory(new Noah4Category { Name = "C" + Guid.NewGuid(), Description = "new" });
            // Putting a category with an existing id changes it in place and returns the same id.
            Assert.Equal(categoryId, db.PutCategory(new Noah4Category { CategoryID = categoryId, Name = "Renamed", Description = "changed" }));
            Assert.Equal("Renamed", db.GetCategoryByID(categoryId).Name);
            Assert.Contains(db.GetCategories(), c => c.CategoryID == categoryId);

            // The reference ties the category to the patient and is read back by patient id.
            db.PutCategoryReference(new Noah4CategoryReference { CategoryID = categoryId, PatientID = patientId });
            Assert.Equal(categoryId, db.GetCategoryReferencesBypatientId(patientId).Single().CategoryID);
            Assert.Null(db.GetCategoryByID(int.MaxValue));
            Assert.Empty(db.GetCategoryReferencesBypatientId(int.MaxValue));
        }

        [Fact]
        public void BackEndSystemIds()
        {
            var no = Guid.NewGuid().ToString();
            int patientId = NewPatient(no);
            string oldId = "B" + Guid.NewGuid(), newId = "B" + Guid.NewGuid();
            // Setting a back-end id returns the patient id. UpdatePatientId then moves the patient
            // from the old back-end id to the new one, after which lookups by the old id give 0 or
            // null.
            Assert.Equal(patientId, db.UpdatePatientIdBackEndSystemPatientId(patientId, oldId));
            Assert.Equal(patientId, db.GetPatientIdByBackEndSystemPatientId(oldId));
            Assert.Equal(patientId, db.UpdatePatientId(oldId, newId));
            Assert.Equal(no, db.GetPatientNoFromBespid(newId));
            Assert.Equal(0, db.GetPatientIdByBackEndSystemPatientId(oldId));
            Assert.Null(db.GetPatientNoFromBespid(oldId));
            // Both updates return 0 rather than throwing when the patient id or the old back-end
            // id is unknown.
            Assert.Equal(0, db.UpdatePatientIdBackEndSystemPatientId(int.MaxValue, "B" + Guid.NewGuid()));
            Assert.Equal(0, db.UpdatePatientId(oldId, "B" + Guid.NewGuid()));
        }

        [Fact]
        public void WsiQuery()
        {
            var action = NewAction(out _);
            var bes = "W" + Guid.NewGuid();
            // The action's patient gets a back-end id so the query can select it by that id.
            db.UpdatePatientIdBackEndSystemPatientId(action.PatientID, bes);
            // The result maps patient id to action ids. Data type 3, the one NewAction uses,
            // returns the action, while data type 1 leaves the patient's list empty.
            Assert.Equal(new[] { action.ActionID }, db.WSIBesQuery(DateTime.Today, null, new[] { 3 }, new[] { bes })[action.PatientID]);
            Assert.Empty(db.WSIBesQuery(DateTime.Today, null, new[] { 1 }, new[] { bes })[action.PatientID]);
        }

        [Fact]
        public void AutoNumbering()
        {
            // Auto numbering is off until a tenant metadata entry under the preferences context
            // holds "true".
            Assert.False(db.IsAutoNumberingEnabled);
            var setting = manager.ApiClient.MetadataPostCreateAsync(new CreateMetadataRequest { Context = TenantMetadataKeys.Preferences.Context, Name = TenantMetadataKeys.Preferences.Names.AutoPatientNumbering, MetadataValue = "true" }, null).Result;
            // The finally deletes the setting even when the assertion fails; otherwise later tests
            // would start with auto numbering on and fail their first check.
            try
            {
                Assert.True(db.IsAutoNumberingEnabled);
            }
            finally
            {
                manager.ApiClient.MetadataDeleteByIdAsync(setting.Guid, null).Wait();
            }
        }

        [Fact]
        public void LogsAndEvents()
        {
            int patientId = NewPatient();
            // Each call lands in a different cloud store: the HIPAA record in the activity logs,
            // the back-end change in the external client events and the GDPR notification in the
            // external events.
            db.HIPAALogAddRec(new HIPAALogRec { UserID = 1, PatientID = patientId, Description = "opened", Timestamp = DateTime.Now });
            db.InformNoahCloudOnChangeInBackendSystem(3, new Noah4Patient { PatientID = patientId }, new System.Collections.Generic.List<Noah4Action> { new Noah4Action { ActionID = 9 } }, Encoding.UTF8.GetBytes("<change/>"));
            db.FireGPDPEvent(new DatabaseNotification { EventType = "PATIENT", PatientID = patientId, Data = "erased" });

            Assert.Contains(Cloud.ActivityLogs.All(), l => l.PatientId == patientId && l.Description == "opened");
            // The client event keeps the inbox and action ids. Its XML is matched as "<change />"
            // because the stored data holds the document re-serialized, with a space before the
            // slash.
            Assert.Contains(Cloud.ExternalClientEvents.All(), e => e.PatientId == patientId && e.InboxId == 3 && e.ActionIds.SequenceEqual(new[] { 9 }) && e.Data.Contains("<change />"));
            Assert.Contains(Cloud.ExternalEvents.All(), e => e.PatientId == patientId && e.Data == "erased");
        }
    }
}
