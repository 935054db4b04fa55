// Stand-in for the cloud API client's HttpResult-returning calls: status code, ETag and result, answered from the in-memory tenant.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Noah.Cloud.App.Public.Model;

namespace Noah.Cloud.App.ApiClient
{
    public partial class NoahCloudAppApiClient
    {
        #region PatientCategories
        /// <summary>The category with the request's name; created from the request when there is none.</summary>
        public async Task<HttpResult<PatientCategory>> EnsurePatientCategoryAsync(CreatePatientCategoryRequest body)
        {
            var found = Cloud.PatientCategories.Find(c => string.Equals(c.Name, body?.Name, StringComparison.OrdinalIgnoreCase));
            return found != null
                ? new HttpResult<PatientCategory> { StatusCode = HttpStatusCode.OK, ETag = Cloud.PatientCategories.ETag(found), Result = found }
                : AsHttpResult(await Responses.PatientCategoriesApi.PostCreateAsync(body));
        }

        public async Task<HttpResult<PatientCategory>> GetPatientCategoryAsync(Guid id)
            => AsHttpResult(await Responses.PatientCategoriesApi.GetByIdAsync(id));

        public async Task<HttpResult<PagedCollectionOfPatientCategory>> QueryPatientCategoriesAsync(int skip, int take)
            => AsHttpResult(await Responses.PatientCategoriesApi.GetPagedAsync(skip, take));

        public async Task<HttpResult<PatientCategory>> UpdatePatientCategoryAsync(Guid patientCategoryId, UpdatePatientCategoryRequest body, string eTag)
            => AsHttpResult(await Responses.PatientCategoriesApi.PutUpdateAsync(patientCategoryId, body, eTag));

        /// <summary>
        /// The correlation id is only passed on to the response face, which ignores it; the real
        /// client sends it with the request as a header.
        /// </summary>
        public async Task<HttpResult<object>> DeletePatientCategoryAsync(Guid patientCategoryId, string x_Correlation_ID = null)
            => AsHttpResult(await Responses.PatientCategoriesApi.DeleteByIdAsync(patientCategoryId, x_Correlation_ID));

        public async Task<HttpResult<object>> PostPatientToCategoryAsync(Guid patientCategoryId, Guid patientId, string x_Correlation_ID = null)
            => AsHttpResult(await Responses.PatientCategoriesApi.PatientMemberPutAsync(patientCategoryId, patientId, x_Correlation_ID));

        public async Task<HttpResult<object>> DeletePatientFromCategoryAsync(Guid patientCategoryId, Guid patientId, string x_Correlation_ID = null)
            => AsHttpResult(await Responses.PatientCategoriesApi.PatientMemberDeleteAsync(patientCategoryId, patientId, x_Correlation_ID));

        public async Task<HttpResult<PagedCollectionOfPatientPatientCategory>> QueryPatientCategoriesForPatientAsync(Guid patientId, int skip, int take)
            => AsHttpResult(await Responses.PatientCategoriesApi.PatientMembershipsGetPagedAsync(patientId, skip, take));

        public async Task<HttpResult<PagedCollectionOfPatientPatientCategory>> QueryPatientsForPatientCategoryAsync(Guid patientCategoryId, int skip, int take)
            => AsHttpResult(await Responses.PatientCategoriesApi.PatientMembersGetPagedAsync(patientCategoryId, skip, take));
        #endregion

        #region PatientFieldRequirements
        public async Task<HttpResult<PagedCollectionOfPatientFieldRequirements>> QueryPatientFieldRequirementsAsync(int skip, int take)
            => AsHttpResult(await Responses.PatientFieldRequirementsApi.GetPagedAsync(skip, take));

        public async Task<HttpResult<PatientFieldRequirements>> UpdatePatientFieldRequirementsAsync(Guid patientFieldRequirementsId, UpdatePatientFieldRequirementsRequest request, string x_Correlation_ID = null)
            => AsHttpResult(await Responses.PatientFieldRequirementsApi.PutUpdateAsync(patientFieldRequirementsId, request, x_Correlation_ID));
        #endregion

        #region PatientGroups
        public async Task<HttpResult<PagedCollectionOfPatientGroup>> QueryPatientGroupsAsync(int skip, int take)
            => AsHttpResult(await Responses.PatientGroupsApi.GetPagedAsync(skip, take));

        public async Task<HttpResult<object>> UpdatePatientGroupsPatientMembersAllAsync(Guid patientId, UpdatePatientGroupsPatientMembersAllRequest body)
            => AsHttpResult(await Responses.PatientGroupsApi.PatientMemberAllPutAsync(patientId, body));

        public async Task<HttpResult<object>> PostPatientToGroupAsync(Guid patientGroupId, Guid patientId, string x_Correlation_ID = null)
            => AsHttpResult(await Responses.PatientGroupsApi.PatientMemberPutAsync(patientGroupId, patientId, x_Correlation_ID));

        public async Task<HttpResult<object>> DeletePatientFromGroupAsync(Guid patientGroupId, Guid patientId, string x_Correlation_ID = null)
            => AsHttpResult(await Responses.PatientGroupsApi.PatientMemberDeleteAsync(patientGroupId, patientId, x_Correlation_ID));

        public async Task<HttpResult<PagedCollectionOfPatientPatientGroup>> QueryPatientGroupsForPatientAsync(Guid patientId, int skip, int take)
            => AsHttpResult(await Responses.PatientGroupsApi.PatientMembershipsGetPagedAsync(patientId, skip, take));

        public async Task<HttpResult<PagedCollectionOfUserAccountPatientGroup>> QueryPatientGroupsForUserAsync(Guid userAccountId, int skip, int take)
            => AsHttpResult(await Responses.PatientGroupsApi.UserMembershipsGetPagedAsync(userAccountId, skip, take));

        public async Task<HttpResult<int>> GetNumberOfPatientsInGroupAsync(Guid patientGroupId)
            => AsHttpResult(await Reply.Run(() => Cloud.PatientGroupMembers.Count(m => m.PatientGroupGuid == NoahCloudAppApiResponses.PatientGroupsFace.Group(patientGroupId).Guid.Guid)));
        #endregion

        #region Patients
        /// <summary>The legacy id of the patient that carries the manufacturer's identification (the given patient when it is one of them); 404 when none.</summary>
        public async Task<HttpResult<int>> GetPatientIdByManufacturerIdentificationAsync(int legacyPatientId, int manufacturerCode, string identification, string x_Correlation_ID = null)
            => AsHttpResult(await Reply.Run(() =>
            {
                var holders = Cloud.PatientIdentifications.Where(i => i.ManufacturerCode == manufacturerCode && i.Identification == identification)
                    .Select(i => Cloud.Patients.Find(p => CloudRows.IsOf(i.PatientId, i.PatientGuid, p))).Where(p => p != null).ToList();
                var patient = holders.FirstOrDefault(p => p.RepAnonID == legacyPatientId) ?? holders.FirstOrDefault()
                    ?? throw ApiException.NotFound(nameof(PatientIdentification), manufacturerCode + "/" + identification);
                return patient.RepAnonID ?? 0;
            }));
        #endregion

        #region Manufacturers
        public async Task<HttpResult<PagedCollectionOfManufacturer>> QueryManufacturerAsync(int skip, int take)
            => AsHttpResult(await Responses.NoahGlobalSettingsApi.ManufacturersGetPagedAsync(skip, take));
        #endregion

        private static HttpResult<T> AsHttpResult<T>(ApiResponse<T> r)
            => new HttpResult<T> { StatusCode = r.HttpStatusCode, ETag = r.HttpResponseHeaders.ETag?.Tag, Result = r.Payload };

        private static HttpResult<object> AsHttpResult(ApiResponse r)
            => new HttpResult<object> { StatusCode = r.HttpStatusCode, ETag = r.HttpResponseHeaders.ETag?.Tag };
    }
}
