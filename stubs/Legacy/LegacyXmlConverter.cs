// Stand-in for the legacy server library's action data converter: legacy bytes in an XML envelope and back.
using System;
using System.Xml.Linq;

namespace NoahServerLib881
{
    public static class LegacyXmlConverter
    {
        /// <summary>Legacy data of a data type and format as an XML document.</summary>
        public static XDocument ToXml(short dataType, short fromFmt, byte[] data)
        {
            return new XDocument(new XElement("LegacyData",
                new XAttribute("DataType", dataType),
                new XAttribute("DataFmt", fromFmt),
                Convert.ToBase64String(data)));
        }

        /// <summary>The legacy bytes an XML document made by ToXml holds.</summary>
        public static byte[] FromXml(short dataType, XDocument doc, short toFmt)
        {
            var root = doc.Root;
            if (root?.Name.LocalName != "LegacyData" || (int)root.Attribute("DataFmt") != toFmt)
                throw new NotSupportedException($"No conversion of data type {dataType} to format {toFmt}.");
            return Convert.FromBase64String(root.Value);
        }
    }
}
