// Stand-in for the cloud tools service's API client: paged reads by legacy id, user accounts and client events, on the in-memory tenant (Cloud).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.App.Tools.Public.Model;
using Action = Noah.Cloud.App.Public.Model.Action;
using CloudStore = Noah.Cloud.App.ApiClient.Cloud;

namespace Noah.Cloud.App.Tools.ApiClient
{
    public partial class NoahCloudAppToolsApiClient
    {
        public NoahCloudAppToolsApiClient(string baseUrl, bool useAuthentication, string tokenEndpointUrl, string clientId, string clientSecret, string[] extraScopes, HttpClientHandler handler)
        {
            // No connection to open: every call is answered by the in-memory tenant.
        }

        public void SetTenantId(Guid tenantId) => CloudStore.TenantId = tenantId;

        public async Task ExternalNoahClientEventsPostCreateAsync(ExternalNoahClientEventRequest request, string x_Correlation_ID) => CloudStore.ExternalClientEvents.Add(request);

        public async Task<PagedCollectionOfCompleteUserAccount> CompleteUserAccountsGetPagedAsync(int skip, int take)
            => Table<CompleteUserAccount>.Page<PagedCollectionOfCompleteUserAccount>(CloudStore.UserAccounts.All().OrderBy(u => u.LegacyId), skip, take);

        public async Task<CompleteUserAccount> UserAccountPostCreateAsync(CreateUserAccountRequest createUser, string x_Correlation_ID)
        {
            int id = CloudRows.NewLegacyId(CloudStore.UserAccounts, createUser.LegacyId, u => u.LegacyId, "UserAccount");
            return CloudStore.UserAccounts.Add(new CompleteUserAccount
            {
                Guid = Guid.NewGuid(), LegacyId = id, Initials = createUser.Initials, FirstName = createUser.FirstName,
                LastName = createUser.LastName, RoleId = createUser.RoleId
            });
        }

        public async Task<PagedCollectionOfSession> PatientSessionsLegacyGetPagedAsync(int legacyPatientId, int skip, int take)
        {
            var p = CloudRows.PatientByLegacyId(legacyPatientId);
            return Table<Session>.Page<PagedCollectionOfSession>(CloudStore.Sessions.Where(s => CloudRows.IsOf(s.PatientId, s.PatientGuid, p)), skip, take);
        }

        public async Task<PagedCollectionOfAction> ActionsForSessionByLegacySessionIdGetPagedAsync(int legacysessionId, int skip, int take)
        {
            var s = CloudRows.SessionByLegacyId(legacysessionId);
            return Table<Action>.Page<PagedCollectionOfAction>(CloudStore.Actions.Where(a => a.SessionId == s.ID), skip, take);
        }

        public async Task<PagedCollectionOfAction> ActionsForLegacyPatientAndDataTypesGetPagedAsync(int legacyPatientId, int skip, int take, IEnumerable<int> dataTypes)
        {
            CloudRows.PatientByLegacyId(legacyPatientId);
            var types = dataTypes?.ToList();
            var found = CloudStore.Actions.Where(a => a.PatientId == legacyPatientId && (types == null || types.Count == 0 || types.Contains(a.Data_Type)));
            return Table<Action>.Page<PagedCollectionOfAction>(found, skip, take);
        }

        public async Task<PagedCollectionOfPatientSetup> PatientSetupsLegacyGetPagedAsync(int legacyId, int skip, int take)
        {
            var p = CloudRows.PatientByLegacyId(legacyId);
            return Table<PatientSetup>.Page<PagedCollectionOfPatientSetup>(CloudStore.PatientSetups.Where(s => CloudRows.IsOf(s.PatientId, s.PatientGuid, p)), skip, take);
        }

        public async Task<PagedCollectionOfPatientSetup> PatientSetupsByLegacyIdAndModuleGroupGetPagedAsync(int legacyPatientId, int moduleGroup, int skip, int take)
        {
            var p = CloudRows.PatientByLegacyId(legacyPatientId);
            return Table<PatientSetup>.Page<PagedCollectionOfPatientSetup>(
                CloudStore.PatientSetups.Where(s => CloudRows.IsOf(s.PatientId, s.PatientGuid, p) && s.ModuleGroup == moduleGroup), skip, take);
        }

        public async Task<PagedCollectionOfPatientIdentification> PatientIdentificationsLegacyGetPagedAsync(int legacyId, int skip, int take)
        {
            var p = CloudRows.PatientByLegacyId(legacyId);
            return Table<PatientIdentification>.Page<PagedCollectionOfPatientIdentification>(
                CloudStore.PatientIdentifications.Where(i => CloudRows.IsOf(i.PatientId, i.PatientGuid, p)), skip, take);
        }
    }
}
