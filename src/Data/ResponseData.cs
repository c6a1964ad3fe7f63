/*
 * Serialises a response's status, url and time value as attributes of a response element, followed
 * by a nested errors element built from its ErrorsData.
 */
using System.Xml;

namespace PelviMex.Data
{
	public class ResponseData
	{
		private readonly string _status;
		private readonly string _url;
		private readonly long _time;
		private readonly ErrorsData _errorsData;

		public ResponseData(string status, string url, long time, ErrorsData errorsData)
		{
			_status = status;
			_url = url;
			_time = time;
			_errorsData = errorsData;
		}

		public static void WriteElement(XmlTextWriter writer, ResponseData data)
		{
			WriteElementStart(writer);
			WriteElementDetails(writer, data);
			WriteElementEnd(writer);
		}

		private static void WriteElementStart(XmlWriter writer)
		{
			writer.WriteStartElement("response");
		}

		private static void WriteElementEnd(XmlWriter writer)
		{
			writer.WriteEndElement();
		}

		private static void WriteElementDetails(XmlWriter writer, ResponseData data)
		{
			writer.WriteAttributeString("status", data._status);
			writer.WriteAttributeString("url", data._url);
			writer.WriteAttributeString("time", data._time.ToString());
			// Written after the attributes, because an XmlWriter cannot add attributes to response
			// once child content has started.
			ErrorsData.WriteElement(writer, data._errorsData);
		}
	}
}
