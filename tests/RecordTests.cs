/*
 * Tests record types of the data layer on the shared host's core. One test drives the core's
 * test-failure notifier through a key filter built from XML and counts the change, update and task
 * events it raises. The others render the self-dispatch metadata, request and trigger records
 * through their static WriteElementDetails methods, each inside a wrapper element <x>, so that
 * whole XML strings can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PelviMex.Data;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// Every class in the "host" collection shares the one HostFixture, and xUnit runs them one
	/// after another, so a test that changes the core must put it back.
	/// </summary>
	[Collection("host")]
	public class RecordTests
	{
		private readonly HostFixture fixture;

		public RecordTests(HostFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Every entry has the value 1, because the tests compare keys only.
		/// </summary>
		private static KeyValuePair<string, object> Entry(string key)
		{
			return new KeyValuePair<string, object>(key, 1);
		}

		[Fact]
		public void TheTestFailureNotifierKeepsOnlyTheTransformersKeysAndReportsEachBatchOnce()
		{
			// The notifier belongs to the shared core, so the finally block removes these handlers
			// and the transformer again.
			var notifier = (XmlCollectionNotifier) fixture.Core.TestFailureNotifier;
			int changed = 0, updated = 0, tasks = 0;
			ExecuteOperationDelegate onChanged = () => changed++, onUpdated = () => updated++, onTask = () => tasks++;
			notifier.OnDataChanged += onChanged;
			notifier.OnUpdatesComplete += onUpdated;
			notifier.OnTaskComplete += onTask;
			var xml = "<keys><key>a</key><key>b</key></keys>";
			// The getter lambda captures the local xml, so setting xml to null further down
			// changes what the next ApplyFilter reads. The parser turns <key> elements into the
			// allowed keys, here a and b.
			notifier.XmlTransformer = new XmlTransformer<ICollection<string>>(() => xml, x => XElement.Parse(x).Elements().Select(e => e.Value).ToList());
			try
			{
				// With keys a and b, setting a,c keeps a, adding c is dropped, and adding b is
				// kept, which gives a,b. For this sequence the test fixes 4 data-changed events, 2
				// update-complete events (one per Fire call) and 1 task-complete event.
				Assert.True(notifier.ApplyFilter());
				notifier.CollectionData = new[] {Entry("a"), Entry("c")};
				notifier.Add(Entry("c"));
				notifier.Add(Entry("b"));
				Assert.Equal(new[] {"a", "b"}, notifier.CollectionData.Select(e => e.Key));
				notifier.FireOnUpdatesComplete();
				notifier.FireOnUpdatesComplete();
				notifier.ReNotifyDataChanged();
				notifier.Clear();
				Assert.Empty(notifier.CollectionData);
				Assert.Equal(new[] {4, 2, 1}, new[] {changed, updated, tasks});

				// A null document, or no transformer at all, makes ApplyFilter fail. After that,
				// no added entry is kept and no data-changed event is raised, while task-complete
				// goes from 1 to 2.
				xml = null;
				Assert.False(notifier.ApplyFilter());
				notifier.Add(Entry("a"));
				notifier.XmlTransformer = null;
				Assert.False(notifier.ApplyFilter());
				Assert.Empty(notifier.CollectionData);
				Assert.Equal(new[] {4, 2}, new[] {changed, tasks});
			}
			finally
			{
				notifier.OnDataChanged -= onChanged;
				notifier.OnUpdatesComplete -= onUpdated;
				notifier.OnTaskComplete -= onTask;
				notifier.XmlTransformer = null;
			}
		}

		/// <summary>
		/// The writer is disposed before the text is read so that its output is flushed.
		/// XmlTextWriter writes everything on one line and closes an empty element as " /&gt;".
		/// </summary>
		private static string Xml(Action<XmlTextWriter> write)
		{
			var text = new StringWriter();
			using (var writer = new XmlTextWriter(text))
			{
				writer.WriteStartElement("x");
				write(writer);
				writer.WriteEndElement();
			}
			return text.ToString();
		}

		/// <summary>
		/// A download failure writes version 0, empty valid and kill_switch, and download_success
		/// false. A malformed document writes its reason lower-cased, so Missing_Root_Node becomes
		/// missing_root_node. A valid one writes "true". The empty dictionary adds nothing to the
		/// element.
		/// </summary>
		[Fact]
		public void SelfDispatchMetadataWritesWhatEachBuilderMade()
		{
			var metadata = new[]
			{
				SelfDispatchMetadata.BuildDownloadFailure("u", "p"),
				SelfDispatchMetadata.BuildMalformedMetadata("u", "p", SelfDispatchMetadata.SelfDispatchXMLFailureReason.Missing_Root_Node),
				SelfDispatchMetadata.BuildValidMetadata("u", "p", "3", "on", new Dictionary<string, int>())
			};

			Assert.Equal(new[]
			{
				"<x xml_version=\"0\" valid=\"\" kill_switch=\"\" download_success=\"false\" url=\"u\" proxy=\"p\" />",
				"<x xml_version=\"0\" valid=\"missing_root_node\" kill_switch=\"\" download_success=\"true\" url=\"u\" proxy=\"p\" />",
				"<x xml_version=\"3\" valid=\"true\" kill_switch=\"on\" download_success=\"true\" url=\"u\" proxy=\"p\" />"
			}, metadata.Select(data => Xml(w => SelfDispatchMetadata.WriteElementDetails(w, data))));
		}

		/// <summary>
		/// The trigger's failures 3,5,3 come out as 3 and 5 in first-seen order, so duplicates are
		/// written once. TriggerFailed_TooLarge is written as trigger_failed, and an empty list
		/// still writes an empty &lt;failures /&gt; element.
		/// </summary>
		[Fact]
		public void SelfDispatchRequestsAndTriggersWriteTheirAttributesAndChildren()
		{
			var errors = new ErrorsData(new List<ErrorData> {new ErrorData("1", "x"), new ErrorData("2", "y")});
			var request = new SelfDispatchRequestData(12, "u", "p", "b", new ResponseData("ok", "v", 5, errors));
			var triggered = new SelfDispatchTriggerData(SelfDispatchTriggerData.SelfDispatchTriggerStatus.Triggered, 1, 2, "s", "3", 9, "b", new List<int> {3, 5, 3});
			var tooLarge = new SelfDispatchTriggerData(SelfDispatchTriggerData.SelfDispatchTriggerStatus.TriggerFailed_TooLarge, 1, 2, "s", "3", 9, "b", new List<int>());

			Assert.Equal("<x request_size=\"12\" url=\"u\" proxy=\"p\" bdid=\"b\"><response status=\"ok\" url=\"v\" time=\"5\"><errors>" +
				"<error code=\"1\" string=\"x\" /><error code=\"2\" string=\"y\" /></errors></response></x>", Xml(w => SelfDispatchRequestData.WriteElementDetails(w, request)));
			Assert.Equal("<x status=\"triggered\" startTime=\"1\" endTime=\"2\" scriptName=\"s\" xml_version=\"3\" request_size=\"9\" bdid=\"b\">" +
				"<failures><failed_test id=\"3\" /><failed_test id=\"5\" /></failures></x>", Xml(w => SelfDispatchTriggerData.WriteElementDetails(w, triggered)));
			Assert.Equal("<x status=\"trigger_failed\" startTime=\"1\" endTime=\"2\" scriptName=\"s\" xml_version=\"3\" request_size=\"9\" bdid=\"b\"><failures /></x>",
				Xml(w => SelfDispatchTriggerData.WriteElementDetails(w, tooLarge)));
		}
	}
}
