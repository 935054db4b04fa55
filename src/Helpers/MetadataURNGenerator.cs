using System;
using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    static class MetadataURNGenerator
    {
        /// <summary>
        /// The URN of a metadata entry: its type, context and name, each escaped, e.g.
        /// "urn:tenant:Preferences:Auto%20patient%20numbering".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string Generate(string metadataType, string context, string name)
        {
            return $"urn:{Uri.EscapeDataString(metadataType)}:{Uri.EscapeDataString(context)}:{Uri.EscapeDataString(name)}";
        }
    }
}
