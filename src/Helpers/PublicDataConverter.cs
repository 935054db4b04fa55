using PRIVEVEX.Noah.CommonUtil;
using Noah.Cloud.App.Public.Model;
using NoahDataObjects;
using NoahServerLib881;
using NoahServerProxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
        /// The standard data format number of XML action data.
        /// </summary>
        internal const short XmlDataFmt = 500;

        /// <summary>
        /// Loads the cloud's data types once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadDataTypes(CloudDataManager dataManager)
        {
            lock (loadedDataTypesLock)
            {
                if (loadedDataTypes)
                    return;
                var dataTypes = Task.Run(() => dataManager.ApiClient.DataTypesGetPagedAsync(0, int.MaxValue)).GetAwaiter().GetResult();
                CDataTypes = dataTypes.Data.Select(d => new CDataType { Code = (short)d.Code, Name = d.Name, DataFmtStd = (short)d.DataFmtStd, IsXml = d.IsXml }).ToList();
                loadedDataTypes = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XDocument GetXDocument(byte[] publicData)
        {
            using (var stream = new MemoryStream(publicData))
                return XDocument.Load(stream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] XDocGetByteArray(XDocument doc, SaveOptions saveOptions)
        {
            using (var writer = new StringWriterUtf8())
            {
                doc.Save(writer, saveOptions);
                return Encoding.UTF8.GetBytes(writer.ToString());
            }
        }

        /// <summary>
        /// Checks the data type against the cloud's list unless told not to or it is one of the
        /// unchecked legacy types; XML data stays XML, legacy data becomes XML where its data type's
        /// standard format is XML, any other data is kept as Base64.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ActionData ConvertToAPIFormat(byte[] publicData, int moduleID, short dataFmtStd, short dataTypeCode, bool IgnoreValidation)
        {
            if (!IgnoreValidation && !LegacyUncheckedDataTypes.Contains(dataTypeCode) && !CDataTypes.Any(d => d.Code == dataTypeCode))
                throw new KeyNotFoundException($"Data type {dataTypeCode} is unknown.");

            if (dataFmtStd == XmlDataFmt)
                return ConvertXML500ToAPIFormat(publicData, dataTypeCode, dataFmtStd);

            var data = ConvertToXMLIfNeeded(moduleID, dataTypeCode, dataFmtStd, publicData, out short newDataFmt);
            return newDataFmt == XmlDataFmt
                ? ConvertXML500ToAPIFormat(data, dataTypeCode, newDataFmt)
                : ConvertLegacyFormatToAPIFormat(data, dataTypeCode, newDataFmt);
        }

        /// <summary>
        /// Legacy data of a data type whose standard format is XML is converted to XML; other data
        /// is returned as it is, in its own format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ConvertToXMLIfNeeded(int moduleID, short dataType, short dataFmt, byte[] publicData, out short newDataFmt)
        {
            if (CDataTypes?.FirstOrDefault(d => d.Code == dataType)?.IsXml == true)
            {
                newDataFmt = XmlDataFmt;
                return XDocGetByteArray(LegacyXmlConverter.ToXml(dataType, dataFmt, publicData), SaveOptions.DisableFormatting);
            }
            newDataFmt = dataFmt;
            return publicData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ActionData ConvertLegacyFormatToAPIFormat(byte[] publicData, short dataTypeCode, short dataFmtStd)
        {
            return new ActionData { Format = "base64", Value = Convert.ToBase64String(publicData), DataFmtStd = dataFmtStd };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ActionData ConvertXML500ToAPIFormat(byte[] publicData, short dataTypeCode, short dataFmtStd)
        {
            return new ActionData { Format = "xml", Value = GetXDocument(publicData).ToString(SaveOptions.DisableFormatting), DataFmtStd = dataFmtStd };
        }
        
        /// <summary>
        /// Legacy bytes of the target format, from XML (an XDocument) or from legacy bytes of
        /// another format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ConvertToLegacyAction<T>(short dataTypeCodeShort, short fromFmt, short toFmt, T publicData)
        {
            var doc = publicData as XDocument ?? LegacyXmlConverter.ToXml(dataTypeCodeShort, fromFmt, publicData as byte[]);
            return LegacyXmlConverter.FromXml(dataTypeCodeShort, doc, toFmt);
        }

        /// <summary>
        /// The action data in the format asked for: XML data as XML bytes or converted to the
        /// legacy format, Base64 data as its bytes when the format matches, else converted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] ConvertToRequestedFormat(ActionData publicData, int dataTypeCode, int toDataFmtStd)
        {
            if (publicData.Format == "xml")
            {
                var doc = XDocument.Parse(publicData.Value);
                return toDataFmtStd == XmlDataFmt
                    ? XDocGetByteArray(doc, SaveOptions.DisableFormatting)
                    : ConvertToLegacyAction((short)dataTypeCode, XmlDataFmt, (short)toDataFmtStd, doc);
            }
            var bytes = Convert.FromBase64String(publicData.Value);
            return publicData.DataFmtStd == toDataFmtStd
                ? bytes
                : ConvertToLegacyAction((short)dataTypeCode, (short)publicData.DataFmtStd, (short)toDataFmtStd, bytes);
        }
        /// <summary>
        /// StringWriter normally reports UTF-16; overriding Encoding changes the encoding named in
        /// the XML declaration.
        /// </summary>
        class StringWriterUtf8 : StringWriter
        {
            public override Encoding Encoding
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return Encoding.UTF8;
                }
            }
        }
    }
}
