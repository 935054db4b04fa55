/*
 * Forwards patient category, patient field requirement, patient group and manufacturer operations
 * to _httpApiClient and turns each raw response into the value the caller gets. Every method
 * starts a Stopwatch before awaiting one client call. It then hands the response, an operation
 * label and that still-running stopwatch to EnsureSuccess, whose returned object supplies the
 * Result (and, for one read, the ETag). The category read and the field requirement update first
 * pass the response to LogTiming and turn a 404 into a null return before EnsureSuccess is
 * reached. Paged queries forward skip and take unchanged, and void operations discard the checked
 * response.
 */
using AutoMapper;
using log4net;
using Newtonsoft.Json;
using Noah.Cloud.App.ApiClient;
using Noah.Cloud.App.Public.Model;
using Noah.Cloud.Common.Public.Model;
using Polly;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Noah.Core;
using Noah.Cloud.Common.Public.PerformanceChecker;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;


namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// ApiClientWrapper is a smart wrapper around the ApiClient
    /// auto-generated from Swagger.yml.
    /// It wraps the ApiClient instance and performs three things
    /// in the background:
    /// piping requests through the Polly resilience framework
    /// auto-converting between AutoMapper types and DataObjects,
    /// and mapping the ApiResult into CoreUtil results. 
    /// </summary>
    internal partial class ApiClientWrapper
    {
        /// <summary>Ensure that the patient category exists</summary>
        /// <param name="body">The patient category to sync</param>
        /// <returns>The patient category.</returns>
        internal async Task<PatientCategory> EnsurePatientCategoryAsync(
            CreatePatientCategoryRequest body,
            string x_Correlation_ID = null
        )
        {
            // The stopwatch starts before the client call and is not stopped here, so the time it
            // holds when handed on covers the whole awaited request.
            var sw = Stopwatch.StartNew();
            // The result of EnsureSuccess replaces the raw result, and only its Result is handed to
            // the caller.
            var result = await _httpApiClient.EnsurePatientCategoryAsync(body);
            result = EnsureSuccess(result, "EnsurePatientCategory", sw);

            return result.Result;
        }

        /// <summary>
        /// Returns the ETag beside the category so that a caller can later hand it to
        /// UpdatePatientCategoryAsync, which forwards its eTag argument unchanged to the client.
        /// </summary>
        internal async Task<Tuple<string, PatientCategory>> GetPatientCategoryAsync(
            Guid id
        )
        {
            var sw = Stopwatch.StartNew();
            var result = await _httpApiClient.GetPatientCategoryAsync(id);
            // LogTiming is given the raw result before the NotFound check, so it runs for every
            // response, including the 404 that returns early below.
            LogTiming(result, "GetPatientCategory", sw);
            // A missing category comes back as null rather than a tuple, and this check runs
            // before EnsureSuccess is reached, so it never sees a 404 from this call. Callers must
            // test for null before reading the ETag or the category.
            if (result.StatusCode == HttpStatusCode.NotFound)
                return null;

            // On any other status the same stopwatch goes to EnsureSuccess after LogTiming has
            // already received it, so both measure from the same start.
            result = EnsureSuccess(result, "GetPatientCategory", sw);
            // Item1 is the ETag and Item2 the category, both read from the object EnsureSuccess
            // returned rather than from the raw response.
            return Tuple.Create(result.ETag, result.Result);
        }

        internal async Task<PagedCollectionOfPatientCategory> QueryPatientCategoriesAsync(
            int skip = 0,
            int take = 20
        )
        {
            // skip and take pass through unchanged, so a call with no arguments asks the client
            // for skip 0 and take 20. The label handed to EnsureSuccess is the singular
            // QueryPatientCategory, not the method name.
            var sw = Stopwatch.StartNew();
            var result = await _httpApiClient.QueryPatientCategoriesAsync(skip, take);
            return EnsureSuccess(result, "QueryPatientCategory", sw).Result;
        }

        internal async Task<PatientCategory> UpdatePatientCategoryAsync(
            Guid patientCategoryId,
            UpdatePatientCategoryRequest body,
            string eTag,
            string x_Correlation_ID = null
        )
        {
            var sw = Stopwatch.StartNew();
            // The eTag goes to the client as the third argument, after the id and body, and the
            // updated category comes from EnsureSuccess's Result.
            var result = await _httpApiClient.UpdatePatientCategoryAsync(patientCategoryId, body, eTag);
            result = EnsureSuccess(result, "UpdatePatientCategory", sw);
            return result.Result;
        }

        /// <summary>
        /// The result is passed through EnsureSuccess, but nothing is returned to the caller.
        /// </summary>
        internal async Task DeletePatientCategoryAsync(
            Guid patientCategoryId,
            string x_Correlation_ID = null
        )
        {
            var sw = Stopwatch.StartNew();
            // The correlation id is forwarded as the client's second argument, right after the
            // category id.
            var result = await _httpApiClient.DeletePatientCategoryAsync(patientCategoryId, x_Correlation_ID);
            EnsureSuccess(result, "DeletePatientCategory", sw);
        }

        internal async Task PostPatientToCategoryAsync(
            Guid patientCategoryId,
            Guid patientId,
            string x_Correlation_ID
        )
        {
            var sw = Stopwatch.StartNew();
            // Both ids and the correlation id go to the client in this order. Nothing from the
            // response is returned, so the only outcome a caller sees is whatever EnsureSuccess
            // does with it.
            var result = await _httpApiClient.PostPatientToCategoryAsync(patientCategoryId, patientId, x_Correlation_ID);
            EnsureSuccess(result, "PostPatientToCategory", sw);
        }

        internal async Task DeletePatientFromCategoryAsync(
            Guid patientCategoryId,
            Guid patientId,
            string x_Correlation_ID
        )
        {
            var sw = Stopwatch.StartNew();
            // Takes the same arguments in the same order as PostPatientToCategoryAsync and
            // likewise only checks the response.
            var result = await _httpApiClient.DeletePatientFromCategoryAsync(patientCategoryId, patientId, x_Correlation_ID);
            EnsureSuccess(result, "DeletePatientFromCategory", sw);
        }


        internal async Task<PagedCollectionOfPatientPatientCategory> QueryPatientCategoriesForPatientAsync(
            Guid patientId,
            int skip = 0,
            int take = 20
        )
        {
            var sw = Stopwatch.StartNew();
            // Returns the same link collection type as QueryPatientsForPatientCategoryAsync below,
            // queried from the patient's side instead of the category's.
            var result = await _httpApiClient.QueryPatientCategoriesForPatientAsync(patientId, skip, take);
            return EnsureSuccess(result, "QueryPatientCategoriesForPatient", sw).Result;
        }

        internal async Task<PagedCollectionOfPatientPatientCategory> QueryPatientsForPatientCategoryAsync(
            Guid patientCategoryId,
            int skip = 0,
            int take = 20
        )
        {
            var sw = Stopwatch.StartNew();
            // The category id selects the page of links, and skip and take are forwarded as given.
            var result = await _httpApiClient.QueryPatientsForPatientCategoryAsync(patientCategoryId, skip, take);
            return EnsureSuccess(result, "QueryPatientsForPatientCategory", sw).Result;
        }


        ////////////// PatientFieldRequirements ////////////////

        internal async Task<PagedCollectionOfPatientFieldRequirements> QueryPatientFieldRequirementsAsync(
            int skip = 0,
            int take = 20
        )
        {
            var sw = Stopwatch.StartNew();
            // The label passed to EnsureSuccess keeps the Async suffix, unlike the category labels
            // above.
            var result = await _httpApiClient.QueryPatientFieldRequirementsAsync(skip, take);
            return EnsureSuccess(result, "QueryPatientFieldRequirementsAsync", sw).Result;
        }

        internal async Task<PatientFieldRequirements> UpdatePatientFieldRequirementsAsync(
        Guid patientFieldRequirementsId,
        UpdatePatientFieldRequirementsRequest request,
        string x_Correlation_ID
    )
        {
            var sw = Stopwatch.StartNew();
            // Unlike UpdatePatientCategoryAsync, no ETag is sent; the record id, request and
            // correlation id go to the client in that order.
            var result = await _httpApiClient.UpdatePatientFieldRequirementsAsync(patientFieldRequirementsId, request, x_Correlation_ID);

            // LogTiming runs on every response, before the 404 shortcut below.
            LogTiming(result, "UpdatePatientFieldRequirementsAsync", sw);
            // As with GetPatientCategoryAsync, a 404 yields null instead of going through
            // EnsureSuccess. Callers receive null when the requirements record does not exist.
            if (result.StatusCode == HttpStatusCode.NotFound)
                return null;

            // Only responses other than 404 reach EnsureSuccess here, and its Result, the updated
            // requirements, is what the caller receives.
            result = EnsureSuccess(result, "UpdatePatientFieldRequirementsAsync", sw);
            return result.Result;
        }


        ////////////// PatientGroup ////////////////

        internal async Task<PagedCollectionOfPatientGroup> QueryPatientGroupsAsync(
            int skip = 0,
            int take = 20
        )
        {
            var sw = Stopwatch.StartNew();
            // Paging follows the same skip and take defaults, 0 and 20, as the other queries.
            var result = await _httpApiClient.QueryPatientGroupsAsync(skip, take);
            return EnsureSuccess(result, "QueryPatientGroupsAsync", sw).Result;
        }

        internal async Task UpdatePatientGroupsPatientMembersAllRequestAsync(
            Guid patientId,
            UpdatePatientGroupsPatientMembersAllRequest body,
            string x_Correlation_ID
        )
        {
            var sw = Stopwatch.StartNew();
            // The wrapper's own name ends in RequestAsync, while the client method it calls and
            // the label handed to EnsureSuccess do not. A search by label should therefore use
            // UpdatePatientGroupsPatientMembersAll.
            var result = await _httpApiClient.UpdatePatientGroupsPatientMembersAllAsync(patientId, body);
            EnsureSuccess(result, "UpdatePatientGroupsPatientMembersAll", sw);
        }

        internal async Task DeletePatientFromGroupAsync(
            Guid patientGroupId,
            Guid patientId,
            string x_Correlation_ID
        )
        {
            var sw = Stopwatch.StartNew();
            // Mirrors DeletePatientFromCategoryAsync for groups: the group id comes first, then
            // the patient id and correlation id, and the response is only checked.
            var result = await _httpApiClient.DeletePatientFromGroupAsync(patientGroupId, patientId, x_Correlation_ID);
            EnsureSuccess(result, "DeletePatientFromGroup", sw);
        }

        internal async Task PostPatientToGroupAsync(
            Guid patientGroupId,
            Guid patientId,
            string x_Correlation_ID
        )
        {
            var sw = Stopwatch.StartNew();
            // Same argument order as DeletePatientFromGroupAsync; the checked response is
            // discarded.
            var result = await _httpApiClient.PostPatientToGroupAsync(patientGroupId, patientId, x_Correlation_ID);
            EnsureSuccess(result, "PostPatientToGroup", sw);
        }

        /// <summary>
        /// Returns the legacy id of the patient that carries the manufacturer's identification.
        /// </summary>
        internal async Task<int> GetPatientIdByManufacturerIdentificationAsync(
            int legacyPatientId,
            int manufacturerCode,
            string identification,
            string x_Correlation_ID
        )
        {
            var sw = Stopwatch.StartNew();
            // All four arguments are forwarded in order. The int comes straight from
            // EnsureSuccess's Result, so there is no null or 404 shortcut as in
            // GetPatientCategoryAsync.
            var result = await _httpApiClient.GetPatientIdByManufacturerIdentificationAsync(
                legacyPatientId,
                manufacturerCode,
                identification,
                x_Correlation_ID);

            return EnsureSuccess(result, "GetPatientIdByManufacturerIdentificationAsync", sw).Result;
        }

        internal async Task<PagedCollectionOfPatientPatientGroup> QueryPatientGroupsForPatientAsync(
            Guid patientId,
            int skip = 0,
            int take = 20
        )
        {
            var sw = Stopwatch.StartNew();
            // Looks up group links from the patient's side; QueryPatientGroupsForUserAsync below
            // does the same for a user account and returns a different collection type.
            var result = await _httpApiClient.QueryPatientGroupsForPatientAsync(patientId, skip, take);
            return EnsureSuccess(result, "QueryPatientGroupsForPatient", sw).Result;
        }

        internal async Task<PagedCollectionOfUserAccountPatientGroup> QueryPatientGroupsForUserAsync(
            Guid userAccountId,
            int skip = 0,
            int take = 20
        )
        {
            var sw = Stopwatch.StartNew();
            // The user account id takes the place of the patient id, with the same skip and take
            // forwarding.
            var result = await _httpApiClient.QueryPatientGroupsForUserAsync(userAccountId, skip, take);
            return EnsureSuccess(result, "QueryPatientGroupsForUserAsync", sw).Result;
        }

        internal async Task<int> GetNumberOfPatientsInGroupAsync(
            Guid patientGroupId
        )
        {
            var sw = Stopwatch.StartNew();
            var result = await _httpApiClient.GetNumberOfPatientsInGroupAsync(patientGroupId);
            // The count is the int Result of the checked response, and no check on its value is
            // made here.
            return EnsureSuccess(result, "GetNumberOfPatientsInGroupAsync", sw).Result;
        }


        //////////////// Manufacturer ///////////////
        internal async Task<PagedCollectionOfManufacturer> QueryManufacturer(
            int skip = 0,
            int take = 20
        )
        {
            // This wrapper has no Async suffix, unlike its neighbours, yet it awaits
            // QueryManufacturerAsync and must itself be awaited; the label handed to EnsureSuccess
            // matches the wrapper's name.
            var sw = Stopwatch.StartNew();
            var result = await _httpApiClient.QueryManufacturerAsync(skip, take);
            return EnsureSuccess(result, "QueryManufacturer", sw).Result;
        }
    }
}
