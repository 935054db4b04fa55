using Noah.Cloud.App.ApiClient;
using NoahDataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Filters that pick one kind of exception out of another.
    /// </summary>
    internal class AggregateExFilter
    {
        /// <summary>
        /// The NoahHttpException the exception is or its AggregateException holds, else null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Exception NoahHttpExFilter(Exception ex)
        {
            return Filter<NoahHttpException>(ex);
        }

        /// <summary>
        /// The KeyNotFoundException the exception is or its AggregateException holds, else null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Exception KeyNotFoundExFilter(Exception ex)
        {
            return Filter<KeyNotFoundException>(ex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Exception DuplicateNameExFilter(Exception ex)
        {
            return Filter<DuplicateNameException>(ex);
        }

        private static Exception Filter<T>(Exception ex) where T : Exception
        {
            if (ex is T)
                return ex;
            return (ex as AggregateException)?.Flatten().InnerExceptions.OfType<T>().FirstOrDefault();
        }
    }
}
