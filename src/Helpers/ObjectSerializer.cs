using Newtonsoft.Json;
using NoahDataObjects;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;

namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Static helpers for Base64, object-to-string and XML conversion.
    /// </summary>
    class ObjectSerializer
    {
        /// <summary>
        /// The serializer keeps each object's type, so StringToObject gives back the type that
        /// ObjectToString was given.
        /// </summary>
        private static readonly JsonSerializerSettings typedSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ConvertToBase64String(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] ConvertFromBase64String(string base64String)
        {
            return Convert.FromBase64String(base64String);
        }

        /// <summary>
        /// The object that ObjectToString wrote into the Base64 string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StringToObject(string base64String)
        {
            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(ConvertFromBase64String(base64String)), typedSettings);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ObjectToString(object obj)
        {
            return ConvertToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, typedSettings)));
        }

        /// <summary>
        /// The XML document the bytes hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XDocument ConvertBytesToXML(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return XDocument.Load(stream);
        }
    }
}
