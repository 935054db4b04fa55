using PRIVEVEX.Noah.CommonUtil;
using Noah.Cloud.App.Public.Model;
using NoahDataObjects;
using NoahServerLib881;
using NoahServerProxy;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;

namespace NoahDatabaseCoreCloud.Helpers
{
    /// <summary>
    /// Converts action data between legacy byte formats, XML and the API model.
    /// </summary>
    internal class PublicDataConverter
    {
        /// <summary>
        /// Lock and flag that guard a one-time load of the data type list.
        /// </summary>
        private static object loadedDataTypesLock = new object();
        private static bool loadedDataTypes = false;

        private static List<CDataType> CDataTypes;
        /// <summary>
        /// Read from settings once, when the class is first used.
        /// </summary>
        private static List<int> LegacyUncheckedDataTypes = NoahSettings.GetLegacyValidationUncheckedDT();

        /// <summary>
        /// Has an empty body, so the flag stays false and CDataTypes stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadDataTypes(CloudDataManager dataManager)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XDocument GetXDocument(byte[] publicData)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] XDocGetByteArray(XDocument doc, SaveOptions saveOptions)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ActionData ConvertToAPIFormat(byte[] publicData, int moduleID, short dataFmtStd, short dataTypeCode, bool IgnoreValidation)
        {
            return null;
        }

        /// <summary>
        /// Returns null and always sets the out format to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ConverToXMLIfNeeded(int moduleID, short dataType, short dataFmt, byte[] publicData, out short newDataFmt)
        {
            newDataFmt = 0;
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ActionData ConvertLegacyFormatToAPIFormat(byte[] publicData, short dataTypeCode, short dataFmtStd)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ActionData ConvertXML500ToAPIFormat(byte[] publicData, short dataTypeCode, short dataFmtStd)
        {
            return null;
        }
        
        /// <summary>
        /// Returns null for every type argument and format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ConvertToLegacyAction<T>(short dataTypeCodeShort, short fromFmt, short toFmt, T publicData)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any target format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] ConvertToRequestedFormat(ActionData publicData, int dataTypeCode, int toDataFmtStd)
        {
            return null;
        }
        /// <summary>
        /// StringWriter normally reports UTF-16; overriding Encoding changes the encoding named in
        /// the XML declaration.
        /// </summary>
        class StringWriterUtf8 : StringWriter
        {
            /// <summary>
            /// Returns null here, not an encoding.
            /// </summary>
            public override Encoding Encoding
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return null;
                }
            }
        }
    }
}
