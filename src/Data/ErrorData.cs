/*
 * Holds an error code and text, and writes them as a single error element with code and string
 * attributes through a static writer method.
 */
using System;

using System.Xml;

namespace PelviMex.Data
{
    public class ErrorData
    {
        private readonly String _code;
        private readonly String _string;

        public ErrorData(String code, String stringData)
        {
            _code = code;
            _string = stringData;
        }

        /// <summary>
        /// Start, attributes and end must run in this order, since XmlWriter accepts attributes
        /// only right after a start element.
        /// </summary>
        public static void WriteElement(XmlWriter writer, ErrorData data)
        {
            WriteElementStart(writer);
            WriteElementDetails(writer, data);
            WriteElementEnd(writer);
        }

        private static void WriteElementStart(XmlWriter writer)
        {
            writer.WriteStartElement("error");
        }

        private static void WriteElementEnd(XmlWriter writer)
        {
            writer.WriteEndElement();
        }

        private static void WriteElementDetails(XmlWriter writer, ErrorData data)
        {
            writer.WriteAttributeString("code", data._code);
            writer.WriteAttributeString("string", data._string);
        }
    }
}
