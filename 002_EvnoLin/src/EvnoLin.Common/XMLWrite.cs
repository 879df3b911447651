/*
 * Creates an XmlTextWriter that writes to a file path in GB18030 encoding, and writes one named
 * element whose value is emitted either as a CDATA section or as escaped text.
 */
using System;
using System.Xml;
using System.Text;

namespace EvnoLin.Common
{
    public class XMLWrite
    {
        public static XmlTextWriter getXmlTextWriter(string Path)
        {
            return new XmlTextWriter(Path, System.Text.Encoding.GetEncoding("gb18030"));
        }

        public static void writeXmlElement(XmlTextWriter xtw, string Name, string Value, XmlElementType XmlType)
        {
            xtw.WriteStartElement(Name);
            // Any XmlElementType other than String, including values outside the enum, is written
            // as CDATA.
            switch (XmlType)
            {
                case XmlElementType.CDATA:
                    xtw.WriteCData(Value);
                    break;
                case XmlElementType.String:
                    xtw.WriteString(Value);
                    break;
                default:
                    xtw.WriteCData(Value);
                    break;
            }
            xtw.WriteEndElement();
        }
    }

    public enum XmlElementType : byte
    {
        CDATA = 0,
        String = 1
    }

   
}
