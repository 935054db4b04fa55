// Stand-in for the host's server proxy and its cloud configuration layer: tenant, event types and portal infos of the in-memory cloud.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Noah.Cloud.App.ApiClient;

namespace NoahServerProxy
{
    public static class PingClient
    {
        public static CloudWebApiAccessor WebApiAccessor { get; } = new CloudWebApiAccessor();
    }

    public class CloudWebApiAccessor
    {
        public NoahDataInterfaces.NoahCloudCfgDatabaseAccesslayer CfgDatabaseAccesslayer { get; } = new NoahDataInterfaces.NoahCloudCfgDatabaseAccesslayer();
        public SubscriptionsApi SubscriptionsApi { get; } = new SubscriptionsApi();

        public async Task<List<NoahSystemCS_SharedLib.PortalInfo>> RequestPortalInfoAsync()
        {
            lock (Cloud.PortalInfos)
                return Cloud.PortalInfos.Select(p => new NoahSystemCS_SharedLib.PortalInfo { Name = p.Name, Url = p.Url }).ToList();
        }
    }

    public class SubscriptionsApi
    {
        /// <summary>The event types the service offers: name and description.</summary>
        public static Dictionary<string, string> EventTypes { get; } = new Dictionary<string, string>
        {
            ["APPLICATION_EVENT"] = "An application sent an event",
            ["ACTION"] = "An action was created, changed or deleted",
            ["PATIENT"] = "A patient was created, changed or deleted",
            ["SESSION"] = "A session was created, changed or deleted",
            ["USER"] = "A user account was created, changed or deleted",
            ["ACTION_NOTE"] = "A note of an action was created, changed or deleted",
            ["PATIENT_GROUP"] = "A patient group was created, changed or deleted",
            ["PATIENT_TO_PATIENTGROUP"] = "A patient was added to or removed from a patient group"
        };

        public async Task<Dictionary<string, string>> GetEventtypesAsync()
        {
            lock (EventTypes) return new Dictionary<string, string>(EventTypes);
        }
    }
}

namespace NoahDataInterfaces
{
    public class NoahCloudCfgDatabaseAccesslayer
    {
        public Guid TenantId => Cloud.TenantId;
    }
}
