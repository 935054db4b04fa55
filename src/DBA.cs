using System;
using System.Runtime.CompilerServices;
using log4net;
using Noah.Cloud.App.ApiClient;
using NoahDatabaseCoreCloud.Helpers;

namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// The wrapper methods whose errors go through DBA.
    /// </summary>
    internal enum ExceptionHandlingMethodName
    {
        CreateActionLegacyAsync,
        CreateActionPreviewAsync,
        CreateEventSubscriptionAsync,
        DeleteActionPreviewLegacyAsync,
        GetActionAsync,
        GetActionLegacyAsync,
        GetActionPreviewAsync,
        GetActionPreviewsAsync,
        GetActionsForModuleAsync,
        GetActionsForPatientAsync,
        GetActionsForSessionAsync,
        GetConnectedAppsLastAccessAsync,
        GetDistinctModuleGroupsAsync,
        GetEventSubscriptionsAsync,
        GetFileOperationsWithUsersAsync,
        GetUsedDataTypesAsync,
        LogFileOperationAsync,
        UpdateActionLegacyAsync,
        UpdateActionPreviewLegacyAsync
    }

    /// <summary>
    /// Error handling of the API client calls.
    /// </summary>
    internal static class DBA
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DBA));

        /// <summary>
        /// Logs the error; a not-found answer returns, so the caller goes on with its null result,
        /// any other API error is thrown as a NoahHttpException, and any other error as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void HandleApiClientExceptionWithLogging(ExceptionHandlingMethodName methodName, Exception exception)
        {
            log.Error($"{methodName} failed - {exception.GetType()}, {exception.GetCombinedMessages()}", exception);
            if (exception is ApiException apiException && apiException.StatusCode == 404)
                return;
            SwaggerToNoahHttpExceptionConverter.ConvertAndThrow(exception);
        }
    }
}
