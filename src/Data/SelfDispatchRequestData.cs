/*
 * Records a request's size, url, proxy and build id together with its ResponseData, and writes
 * them as request_size, url, proxy and bdid attributes on the caller's open element, followed by a
 * nested response element.
 */
using System.Xml;

namespace PelviMex.Data
{
	public class SelfDispatchRequestData
	{
		readonly long _requestSize;

		readonly string _url;
		readonly string _proxy;

		readonly string _buildID;

		readonly ResponseData _responseData;

		public SelfDispatchRequestData(
				long requestSize, 
				string url, 
				string proxy, 
				string buildID,
				ResponseData responseData
				)
		{
			this._requestSize = requestSize;
			this._url = url;
			this._proxy = proxy;
			this._buildID = buildID;

			this._responseData = responseData;
		}

		public static void WriteElementDetails(XmlTextWriter writer, SelfDispatchRequestData data)
		{
			writer.WriteAttributeString("request_size", data._requestSize.ToString());
			writer.WriteAttributeString("url", data._url);
			writer.WriteAttributeString("proxy", data._proxy);
			writer.WriteAttributeString("bdid", data._buildID);
			// Must come last, because no attributes can follow it.
			ResponseData.WriteElement(writer, data._responseData);
		}
	}
}
