using NoahDataObjects;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Static helpers for Base64, object-to-string and XML conversion.
    /// </summary>
    class ObjectSerializer
    {
        /// <summary>
        /// Returns null for any input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ConvertToBase64String(byte[] bytes)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] ConvertFromBase64String(string base64String)
        {
            return null;
        }

        /// <summary>
        /// Returns null whatever string is given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StringToObject(string base64String)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ObjectToString(object obj)
        {
            return null;
        }

        /// <summary>
        /// Returns null, not a parsed document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XDocument ConvertBytesToXML(byte[] data)
        {
            return null;
        }
    }
}
