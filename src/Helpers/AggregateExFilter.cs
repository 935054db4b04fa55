using Noah.Cloud.App.ApiClient;
using NoahDataObjects;
using System;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Filters that pick one kind of exception out of another.
    /// </summary>
    internal class AggregateExFilter
    {
        /// <summary>
        /// Returns null for every input, so callers cannot tell a match from no match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Exception NoahHttpExFilter(Exception ex)
        {
            return null;
        }

        /// <summary>
        /// Returns null whatever exception is given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Exception KeyNotFoundExFilter(Exception ex)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Exception DuplicateNameExFilter(Exception ex)
        {
            return null;
        }
    }
}
