using Noah.Cloud.App.ApiClient;
using NoahDataObjects;
using System;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Turns an exception from the API client into a Noah HTTP exception.
    /// </summary>
    class SwaggerToNoahHttpExceptionConverter
    {
        /// <summary>
        /// An API exception is thrown as a NoahHttpException with its status and message; any
        /// other exception is rethrown as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConvertAndThrow(Exception ex)
        {
            if (ex is ApiException apiEx)
                throw new NoahHttpException(apiEx.StatusCode, apiEx.Message);
            if (ex is Noah.Cloud.App.ApiClient.Api.ApiException accessEx)
                throw new NoahHttpException(accessEx.ErrorCode, accessEx.Message);
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}
