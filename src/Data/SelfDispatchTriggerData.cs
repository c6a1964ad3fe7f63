/*
 * Holds the result of one trigger attempt: its status, start and end times, script name, XML
 * version, request size, build id and the ids of failed tests. WriteElementDetails adds these as
 * attributes to an element the caller has opened, then appends a failures element listing the test
 * ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using PelviMex.FlowControl;

namespace PelviMex.Data
{
	public class SelfDispatchTriggerData
	{
		public enum SelfDispatchTriggerStatus
		{
			Triggered,
			TriggerFailed_TooLarge
		}

		public readonly SelfDispatchTriggerStatus Status;

		public readonly long ScriptStartUTCTime;  
		public readonly long ScriptEndUTCTime;

		public readonly string ScriptName;

		public readonly string XmlVersion;

		public readonly long RequestSize;

		public readonly string BuildID;

		public readonly List<int> TestFailures;

		public SelfDispatchTriggerData(SelfDispatchTriggerStatus status, long scriptStartUTCTime, long scriptEndUTCTime, string scriptName,
			                               string xmlVersion, long requestSize, string buildID, List<int> testFailures)
		{
			this.Status = status;
			this.ScriptStartUTCTime = scriptStartUTCTime;
			this.ScriptEndUTCTime = scriptEndUTCTime;
			this.ScriptName = scriptName;
			this.XmlVersion = xmlVersion;
			this.RequestSize = requestSize;
			this.BuildID = buildID;
			this.TestFailures = testFailures;
		}

		public static void WriteElementDetails(XmlTextWriter writer, SelfDispatchTriggerData data)
		{
			// Triggered maps to "triggered" and TriggerFailed_TooLarge to "trigger_failed"; any
			// other value writes no status attribute.
			switch(data.Status)
			{
				case SelfDispatchTriggerStatus.Triggered:
					writer.WriteAttributeString("status", "triggered");
					break;
				case SelfDispatchTriggerStatus.TriggerFailed_TooLarge:
					writer.WriteAttributeString("status", "trigger_failed");
					break;
			}
			
			writer.WriteAttributeString("startTime", data.ScriptStartUTCTime.ToString());
			writer.WriteAttributeString("endTime", data.ScriptEndUTCTime.ToString());
			writer.WriteAttributeString("scriptName", data.ScriptName);
			writer.WriteAttributeString("xml_version", data.XmlVersion);
			writer.WriteAttributeString("request_size", data.RequestSize.ToString());
			writer.WriteAttributeString("bdid", data.BuildID);
			// All attributes must be written before this child element is started.
			writer.WriteStartElement("failures");
			// Repeated ids are written once: failures [3, 5, 3] give two failed_test elements, for
			// 3 and 5. A null list throws.
			foreach(var failure in data.TestFailures.Distinct())
			{
				writer.WriteStartElement("failed_test");
				writer.WriteAttributeString("id", failure.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}    
	}
}
