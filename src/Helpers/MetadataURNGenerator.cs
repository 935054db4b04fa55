using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCloud.Helpers
{
    static class MetadataURNGenerator
    {
        /// <summary>
        /// Returns null for any type, context and name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string Generate(string metadataType, string context, string name)
        {
            return null;
        }
    }
}
