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
        /// Has an empty body, so nothing is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConvertAndThrow(Exception ex)
        {
        }
    }
}
