using System;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using NoahDatabaseCoreCloud;
using Xunit;

// The stand-in cloud and CloudDataManager.Current live once per process: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NoahDatabaseCoreCloud.Tests
{
    internal static class TestCloud
    {
        /// <summary>Creates the data manager as the example does.</summary>
        internal static CloudDataManager NewManager()
        {
            return new CloudDataManager("https://localhost/api", "https://localhost/connect/token", "test-client", "test-secret", "noah.api noah.tools", Guid.NewGuid());
        }

        /// <summary>A new patient with one session, stored through the wrapper.</summary>
        internal static async Task<Session> NewSessionAsync(CloudDataManager manager)
        {
            var patient = await manager.ApiClient.PatientsPostCreateAsync(new CreatePatientRequest { FirstName = "Test", LastName = "Patient" }, null);
            return await manager.ApiClient.PatientSessionsLegacyPostCreateAsync(patient.RepAnonID.Value, new CreateSessionLegacyRequest { SessionDate = DateTime.Today }, null);
        }

        /// <summary>A new action of the data type in the session, stored through the wrapper.</summary>
        internal static async Task<Noah.Cloud.App.Public.Model.Action> NewActionAsync(CloudDataManager manager, Session session, int dataType)
        {
            return await manager.ApiClient.ActionsPostCreateLegacyAsync(new CreateActionLegacyRequest
            {
                PatientId = session.PatientId, SessionId = session.ID.Value, Data_Type = dataType, Module_Id = 1, ActionDate = DateTime.Today,
                Data = new ActionData { Format = "base64", Value = "AQID", DataFmtStd = 1 }
            }, null);
        }
    }
}
