/*
 * Wraps a list of ErrorData and writes it as an errors element containing one error child per
 * entry, in list order.
 */
using System.Collections.Generic;

using System.Xml;

namespace PelviMex.Data
{
    public class ErrorsData
    {
        private readonly List<ErrorData> _errorData;

        public ErrorsData(List<ErrorData> errorData)
        {
            // The caller's list is kept by reference, so entries added to it later are written
            // too.
            _errorData = errorData;
        }

        public static void WriteElement(XmlWriter writer, ErrorsData data)
        {
            WriteElementStart(writer);
            WriteElementDetails(writer, data);
            WriteElementEnd(writer);
        }

        private static void WriteElementStart(XmlWriter writer)
        {
            writer.WriteStartElement("errors");
        }

        private static void WriteElementEnd(XmlWriter writer)
        {
            writer.WriteEndElement();
        }

        private static void WriteElementDetails(XmlWriter writer, ErrorsData data)
        {
            // An empty list still yields an empty errors element; a null list throws when
            // enumerated.
            foreach (ErrorData e in data._errorData)
            {
                ErrorData.WriteElement(writer, e);
            }
        }
    }
}
