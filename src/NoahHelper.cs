using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud
{
    /// <summary>
    /// Extension helpers shared by the wrapper and the data manager.
    /// </summary>
    internal static class NoahHelper
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions, joined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetCombinedMessages(this Exception ex)
        {
            var messages = new List<string>();
            for (var e = ex; e != null; e = e.InnerException)
                messages.Add(e.Message);
            return string.Join(" -> ", messages);
        }
    }
}
