/*
 * Tests two start-up paths. The first is PatientLegacyIds, which maps a new patient's RepAnonID to
 * its Guid and back through the manager's ApiClient. The second is the single event subscription
 * that all CloudDataManager instances on this machine share.
 */
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;
using NoahDatabaseCoreCloud.Helpers.Caches;
using Xunit;

namespace NoahDatabaseCoreCloud.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task PatientLegacyIdsResolveACreatedPatientBothWays()
        {
            using var manager = TestCloud.NewManager();
            var patient = await manager.ApiClient.PatientsPostCreateAsync(new CreatePatientRequest { FirstName = "Ada", LastName = "Byron", PatientNo = "LEG-1" }, null);

            Assert.Equal(patient.Guid.Guid, await new PatientLegacyIds().GetGuidByLegacyIdAsync(patient.RepAnonID.Value, manager.ApiClient));
            Assert.Equal(patient.RepAnonID.Value, await new PatientLegacyIds().GetLegacyIdByGuidAsync(patient.Guid, manager.ApiClient));
        }

        [Fact]
        public async Task StartHoldsTheOneSubscriptionOfThisMachine()
        {
            using var first = TestCloud.NewManager();
            using var second = TestCloud.NewManager();

            // Only subscriptions calling back to the event receiver count. After two managers
            // start there must be exactly one, covering every event type, and the later manager
            // becomes CloudDataManager.Current.
            var own = (await second.ApiClient.EventSubscriptionsGetPagedAsync(0, 100)).Data
                .Where(s => s.CallbackUrl.EndsWith("/api/eventreceiver")).ToList();
            Assert.Single(own);
            Assert.Equal(own[0].Guid.Guid, first.EventSubscriptionGuid);
            Assert.Equal(first.EventSubscriptionGuid, second.EventSubscriptionGuid);
            Assert.Equal(NoahServerProxy.SubscriptionsApi.EventTypes.Count, own[0].IncludedEventTypes.Count);
            Assert.Same(second, CloudDataManager.Current);
        }
    }
}
