/*
 * Describes a self-dispatch XML source through its download result, url, proxy, validity, version
 * and kill switch. Instances are built only through three factory methods, which fill the fields
 * for a failed download, a downloaded but malformed document, or a valid one. WriteElementDetails
 * then emits six fields as attributes on an element the caller has already opened.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PelviMex.FlowControl;

namespace PelviMex.Data
{
	public class SelfDispatchMetadata
	{
		public enum SelfDispatchXMLFailureReason
		{
			Malformed_XML,
			Missing_Root_Node,
			Missing_Root_Attributes
		}

		public readonly string DownloadSuccess;
		public readonly string SourceUrl;
		public readonly string SourceProxy;

		public readonly string Valid;
		public readonly string Version;
		public readonly string KillSwitch;

		public readonly Dictionary<string, int> TestKeyIndexLookup;

		public string BuildID { get; set; }
		public object ScriptRunXmlAppender { get; set; }

		public static SelfDispatchMetadata BuildDownloadFailure(string sourceUrl, string sourceProxy)
		{
			// A failed download gives download_success "false", an empty valid, xml_version "0",
			// an empty kill_switch and a null TestKeyIndexLookup.
			return new SelfDispatchMetadata("false", sourceUrl, sourceProxy, "", "0", "", null);
		}

		public static SelfDispatchMetadata BuildMalformedMetadata(string sourceUrl, string sourceProxy, SelfDispatchXMLFailureReason reason)
		{
			// The reason name is lowercased into valid, so Missing_Root_Node becomes
			// "missing_root_node"; the version is "0".
			return new SelfDispatchMetadata("true", sourceUrl, sourceProxy, reason.ToString().ToLower(), "0", "", null);
		}

		public static SelfDispatchMetadata BuildValidMetadata(string sourceUrl, string sourceProxy, string version, string killSwitch, Dictionary<string, int> testKeyIndexLookup)
		{
			return new SelfDispatchMetadata("true", sourceUrl, sourceProxy, "true", version, killSwitch, testKeyIndexLookup);
		}

		private SelfDispatchMetadata(string downloadSuccess, string sourceUrl, string sourceProxy, string valid, string version, string killSwitch, Dictionary<string, int> testKeyIndexLookup)
		{
			this.DownloadSuccess = downloadSuccess;
			this.SourceUrl = sourceUrl;
			this.SourceProxy = sourceProxy;

			this.Version = version;
			this.Valid = valid;
			this.KillSwitch = killSwitch;

			this.TestKeyIndexLookup = testKeyIndexLookup;
		}

		/// <summary>
		/// Only attributes are written, so this must run before any child content of the open
		/// element; BuildID, ScriptRunXmlAppender and the lookup are not written here.
		/// </summary>
		public static void WriteElementDetails(XmlTextWriter writer, SelfDispatchMetadata data)
		{
			writer.WriteAttributeString("xml_version", data.Version);
			writer.WriteAttributeString("valid", data.Valid);
			writer.WriteAttributeString("kill_switch", data.KillSwitch);

			writer.WriteAttributeString("download_success", data.DownloadSuccess);
			writer.WriteAttributeString("url", data.SourceUrl);
			writer.WriteAttributeString("proxy", data.SourceProxy);
		}
	}
}
