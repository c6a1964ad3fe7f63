/*
 * xUnit tests of the core's background work: tracking-data delivery, the cache archive agent, the
 * agent installer download, the thread-safe copy utility and SafeThread. Some act on the shared
 * in-process host from HostFixture. Others start a separate program with ProgramRun, passing
 * settings and add-on DLLs and then reading its output and its Data folder. Serve runs a local
 * HTTP listener that hands out the test installer, and Probe wraps SafeThread to record which of
 * its callbacks ran. Tests that subscribe to shared events or write shared files undo this in
 * finally blocks, so the shared host stays usable for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using meldanix.Core.State;
using meldanix.Core.Utilities;
using PelviMex.AddOn;
using PelviMex.FlowControl;
using PelviMex.State;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// xUnit runs tests of one collection one at a time, which matters because these tests change
	/// shared core state.
	/// </summary>
	[Collection("host")]
	public class BackgroundTests
	{
		private readonly HostFixture fixture;

		public BackgroundTests(HostFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Whole seconds since the Unix epoch in UTC, the form of the archive folder names here;
		/// for example, Now - 31 * 86400 names a folder 31 days old.
		/// </summary>
		private static long Now
		{
			get { return (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }
		}

		[Fact]
		public void EachTrackingDataReachesTheSubscriberAsSubmittedInABatchAndThreadOfItsOwn()
		{
			var id = new StringsToIContextUniqueIdentification("bg.id", "bg");
			// One item of each of eight tracking-data types, so delivery is checked for every
			// type.
			var datas = new object[]
			{
				new TriggerInfo(id, "r", true), new TrackingData(id, "d"), new EventTrackingData("e", id, "p", default(ActionItemStatus)),
				new UserSettingData("k", true, false), new RawTrackingData("<x/>"), new WarrantyTrackingData("e", "s", "US"),
				new ViewTrackingData(null), new ClickTrackingData(null)
			};
			var batches = new List<object[]>();
			var submitter = Thread.CurrentThread;
			// Each batch is stored as its data followed by the thread it arrived on.
			DataCollatedEventHandler subscriber = batch =>
			{
				lock (batches) batches.Add(batch.Select(d => d.Data).Concat(new[] {Thread.CurrentThread}).ToArray());
			};
			fixture.Core.DataRedistributor.DataCollated += subscriber;
			try
			{
				foreach (var data in datas) fixture.Core.DataRedistributor.SubmitData(data);
				// The shared host may deliver other data too, so only batches starting with one of
				// this test's items are counted.
				Func<object[][]> mine = () => { lock (batches) return batches.Where(b => datas.Contains(b[0])).ToArray(); };

				Assert.True(SpinWait.SpinUntil(() => mine().Length == datas.Length, 10000));
				// Two elements means one item plus the thread: no batch held two of the items.
				Assert.All(mine(), b => Assert.Equal(2, b.Length));
				// Sorted by type name so arrival order does not matter; the eight type names are
				// distinct.
				Assert.Equal(datas.OrderBy(d => d.GetType().Name), mine().Select(b => b[0]).OrderBy(d => d.GetType().Name));
				// No batch may arrive on the submitting thread.
				Assert.DoesNotContain(submitter, mine().Select(b => b[1]));
			}
			finally
			{
				fixture.Core.DataRedistributor.DataCollated -= subscriber;
			}
		}

		[Fact]
		public void TrackingDataGoesOutByTensOrAfterTenSecondsAndTheRestAtExit()
		{
			var settings = new Dictionary<string, string> {{"pcdroverrides:app.tracking.debugthreads", "true"}, {"background.submit", "true"}};
			using (var run = new ProgramRun(settings, new[] {"BackgroundAddOn.dll"}))
			{
				// Twelve items are submitted at once, but only a batch of ten goes out at first:
				// bg#10# appears while bg#11# is held back.
				Assert.True(run.WaitFor("bg#10#"), run.Output);
				Assert.DoesNotContain("bg#11#", run.Output);
				// The 20-second limit covers the 10.5-second delay before bg#13# and bg#14# are
				// submitted; by then the held-back bg#12# must be out.
				Assert.True(run.WaitFor("bg#13#", 20), run.Output);
				Assert.Contains("bg#12#", run.Output);
				Assert.DoesNotContain("bg#14#", run.Output);
				var output = run.End();
				// bg#14# must appear after "input ended" and before "host: exited", so data still
				// pending at exit goes out during shutdown.
				Assert.InRange(output.IndexOf("bg#14#"), output.IndexOf("input ended"), output.IndexOf("host: exited"));
			}
		}

		[Fact]
		public void ScriptsStoppingArchivesTheCacheRecordsAFinishedScriptAndDeletesOldArchives()
		{
			var agent = fixture.Core.CacheArchiveAgent;
			var cache = ProgramDataAccessHelper.CachePath;
			var archives = Path.Combine(cache, "archives");
			// The asserts expect old removed and young kept, so the age limit in force lies
			// between 29 and 31 days.
			var old = Directory.CreateDirectory(Path.Combine(archives, (Now - 31 * 86400).ToString()));
			var young = Directory.CreateDirectory(Path.Combine(archives, (Now - 29 * 86400).ToString()));
			// The name is not a number, so the agent logs a parse error for it.
			var junk = Directory.CreateDirectory(Path.Combine(archives, "bg-junk"));
			var script = "bg" + Guid.NewGuid().ToString("N");
			var log = new StringWriter();
			var console = Console.Out;
			// The cast reaches the concrete machine, whose State setter drives the agent.
			var machine = (ScriptsRunningStateMachine) fixture.Core.StateManager.ScriptRunningStateMachine;
			var changes = 0;
			var backups = new List<long>();
			ExecuteOperationDelegate changed = () => changes++;
			Action<long> backedUp = backups.Add;
			machine.OnStateChanged += changed;
			agent.BackupComplete += backedUp;
			// Console output is captured because the agent's log lines are asserted on.
			Console.SetOut(log);
			try
			{
				// The first pass writes a script ending with <Aborted/> and the second one
				// without; script + end.Length names them script10 and script0.
				foreach (var end in new[] {"<Aborted/>", ""})
				{
					File.WriteAllText(Path.Combine(cache, "filteredtestrun.xml"),
						"<TestRun><DiagInfo><Tests><ScriptFile>" + script + end.Length + "</ScriptFile>" + end + "</Tests></DiagInfo></TestRun>");
					Thread.Sleep(1100); // an archive is named by its second
					// Each value is set twice, so only changes count: two passes, each with one
					// rise and one fall, give the four changes asserted.
					machine.State = true;
					machine.State = true;
					machine.State = false;
					machine.State = false;
				}
				// late.txt is added twice with different content; the archive keeps the first
				// content, "1", and the second add logs a warning.
				var late = Path.Combine(cache, "late.txt");
				File.WriteAllText(late, "1");
				agent.AddFileToBackup(late);
				File.WriteAllText(late, "2");
				agent.AddFileToBackup(late);
				agent.AddFileToBackup(late + ".missing");
				// An empty script name is refused with an error, and the value under the key with
				// nothing after the dot stays empty.
				agent.SetLastScriptCompletionTime("", 1);
				Console.SetOut(console);

				Assert.Contains("ERROR CacheArchiveAgent: Could not parse a cache archive folder as numeric:  " + junk.FullName, log.ToString());
				Assert.Contains("WARN CacheArchiveAgent: Not backing up the file '" + late, log.ToString());
				Assert.Contains("ERROR CacheArchiveAgent: Cannot add the file '" + late + ".missing' to the archive folder.  The file doesn't exist!", log.ToString());
				Assert.Contains("ERROR CacheArchiveAgent: In SetLastScriptCompletionTime the scriptName can't be null or empty", log.ToString());
				Assert.Equal("", fixture.Core.DataStore.GetValue("lastscriptcompletionbackuptime."));
				Assert.Equal(4, changes);
				// Each pass made a backup; backups[1] is the second pass, the script without
				// <Aborted/>.
				Assert.Equal(2, backups.Count);
				// The aborted script gets no completion time; the other gets the second backup's
				// time, both from the agent and in the data store.
				Assert.Null(agent.GetLastScriptCompletionTime(script + 10));
				Assert.Equal(backups[1], agent.GetLastScriptCompletionTime(script + 0));
				Assert.Equal(backups[1].ToString(), fixture.Core.DataStore.GetValue("lastscriptcompletionbackuptime." + script + 0));
				// late.txt was added after both passes, yet it sits in the second backup's folder.
				Assert.Equal("1", File.ReadAllText(Path.Combine(archives, backups[1] + "/late.txt")));
				Assert.True(File.Exists(Path.Combine(archives, backups[1] + "/filteredtestrun.xml")));
				Assert.False(Directory.Exists(old.FullName));
				Assert.True(Directory.Exists(young.FullName));
			}
			finally
			{
				Console.SetOut(console);
				machine.OnStateChanged -= changed;
				agent.BackupComplete -= backedUp;
				// Removes the two backups plus the young and junk folders; the agent has already
				// deleted old.
				foreach (var folder in backups.Select(b => b.ToString()).Concat(new[] {young.Name, junk.Name})) Directory.Delete(Path.Combine(archives, folder), true);
				foreach (var file in new[] {"filteredtestrun.xml", "late.txt"}) File.Delete(Path.Combine(cache, file));
			}
		}

		[Theory]
		[InlineData("true", false)]
		[InlineData("false", true)]
		public void TheArchiveSettingsSetTheMaximumAgeOrTurnTheAgentOff(string enable, bool oldKept)
		{
			// A fresh build id gives the run its own program-data folder, which finally removes.
			var build = "bg" + Guid.NewGuid().ToString("N");
			// The cache of another build: beside this build's (<program data>/<build>/cache).
			var buildFolder = Path.Combine(Directory.GetParent(ProgramDataAccessHelper.CachePath).Parent.FullName, build);
			// With the limit set to 1 day, the 2-day-old folder is over it and the 12-hour-old one
			// (43200 s) under it.
			var old = Directory.CreateDirectory(Path.Combine(buildFolder, "cache", "archives", (Now - 2 * 86400).ToString())).FullName;
			var young = Directory.CreateDirectory(Path.Combine(buildFolder, "cache", "archives", (Now - 43200).ToString())).FullName;
			try
			{
				// With enable false the agent is off and old stays; the InlineData rows pair
				// "true" with old not kept.
				var settings = new Dictionary<string, string> {{"custom.BuildID", build}, {"ScriptResultArchive.enable", enable}, {"ScriptResultArchive.max.age.days", "1"}};
				using (var run = new ProgramRun(settings, new string[0]))
				{
					// The run ends once it reports its UI queue running, and the folders are
					// checked after that.
					Assert.True(run.WaitFor("host: running the UI queue"), run.Output);
				}

				Assert.Equal(oldKept, Directory.Exists(old));
				Assert.True(Directory.Exists(young));
			}
			finally
			{
				Directory.Delete(buildFolder, true);
			}
		}

		[Fact]
		public void OtherCustomersHaveNoAgentManager()
		{
			Assert.Null(fixture.Core.StateManager.SupportAssistAgentManager);
		}

		[Fact]
		public void ForTorritixTheStartDownloadsTheAgentInstallerAndLaunchesItSilently()
		{
			string url;
			using (Serve(out url))
			using (var run = new ProgramRun(Torritix(url + "installer.exe"), new string[0]))
			{
				// The test installer writes its command-line arguments to this file when run.
				var marker = Path.Combine(run.Folder, "Data", "installer-ran.txt");

				// Allows up to 30 seconds for the download, the launch and the installer's own
				// write.
				Assert.True(SpinWait.SpinUntil(() => File.Exists(marker), 30000), run.Output);
				Assert.Equal("/S", File.ReadAllText(marker));
				Assert.Contains("SupportAssistAgent.Installation.InProgress\tTrue", File.ReadAllText(Path.Combine(run.Folder, "Data", "storage.txt")));
				Assert.Contains("agent manager: started", run.Output);
			}
		}

		[Theory]
		[InlineData(null, "DEBUG DownloadInstallerAction: SupportAssistAgent Installer url could not be resolved")]
		[InlineData("missing.exe", "missing.exe failed: ")]
		public void WithoutAUrlOrADownloadNoInstallerIsLaunched(string file, string line)
		{
			string url;
			// A null file gives an empty url setting; missing.exe names a path the server answers
			// with 404.
			using (Serve(out url))
			using (var run = new ProgramRun(Torritix(file == null ? "" : url + file), new string[0]))
			{
				Assert.True(run.WaitFor(line), run.Output);
				run.End();

				// Neither case leaves an installer file in Data or an in-progress flag in any
				// storage file.
				Assert.Empty(Directory.GetFiles(Path.Combine(run.Folder, "Data"), "*installer*", SearchOption.AllDirectories));
				Assert.False(File.Exists(Path.Combine(run.Folder, "Data", "AgentInstaller.exe")));
				Assert.DoesNotContain("InProgress", string.Concat(Directory.GetFiles(run.Folder, "storage.txt", SearchOption.AllDirectories).Select(File.ReadAllText)));
			}
		}

		[Fact]
		public void TheAgentInstallerDownloadStartsAgainAfterAnEarlierAttemptEnded()
		{
			// The in-process host's installer address has no listener: each download fails.
			foreach (var manager in new[] {new SupportAssistAgentManager(), new SupportAssistAgentManager()})
			{
				fixture.Core.UISynchronization.Invoke(new DownloadInstallerAction(manager).Execute);
				// DownloadGuid leaves Guid.Empty when a download starts and IsDownloading turns
				// false when it ends, so both managers must have started and finished.
				Assert.True(SpinWait.SpinUntil(() => manager.DownloadGuid != Guid.Empty && !manager.IsDownloading, 10000));
			}
		}

		private static Dictionary<string, string> Torritix(string url)
		{
			// Debug logging is on because one expected line is logged at DEBUG level.
			return new Dictionary<string, string> {{"pcdroverrides:Customer", "torritix"}, {"agent.installer.url", url}, {"log.debug", "true"}};
		}

		/// <summary>
		/// Serves the test installer at &lt;url&gt;installer.exe, on a listener on 127.0.0.1; else 404.
		/// </summary>
		private static IDisposable Serve(out string url)
		{
			// Read once; each request for /installer.exe gets the same bytes.
			var installer = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe"));
			// Port 0 lets the system pick a free port; the probe is stopped at once so
			// HttpListener can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
			probe.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					// Serves until the listener is disposed; GetContext then throws, and the catch
					// ends the thread.
					while (true)
					{
						var context = listener.GetContext();
						if (context.Request.Url.AbsolutePath == "/installer.exe") context.Response.OutputStream.Write(installer, 0, installer.Length);
						else context.Response.StatusCode = 404;
						context.Response.Close();
					}
				}
				catch (Exception)
				{
				}
			}) {IsBackground = true}.Start();
			// The caller's using disposes the listener, which stops the serving thread.
			return listener;
		}

		[Fact]
		public void UtilityCopiesCopyFilesAndFoldersWithSubFoldersOverwritingOnlyWhenAsked()
		{
			var utility = fixture.Core.UtilityProvider;
			var root = Path.Combine(Path.GetTempPath(), "bg-" + Guid.NewGuid().ToString("N"));
			// Creates root/source/sub and keeps the path of source.
			var source = Directory.CreateDirectory(Path.Combine(root, "source", "sub")).Parent.FullName;
			var original = Path.Combine(source, "sub", "f.txt");
			var copy = Path.Combine(root, "copy", "sub", "f.txt");
			var file = Path.Combine(root, "g.txt");
			try
			{
				File.WriteAllText(original, "1");
				// With no target files yet, these copies succeed even without overwrite.
				utility.CopyDirectoryThreadSafe(source, Path.Combine(root, "copy"), false);
				utility.CopyFileThreadSafe(original, file, false);
				Assert.Equal("1", File.ReadAllText(copy));
				File.WriteAllText(original, "2");
				// With overwrite false, copying over existing targets throws IOException, for
				// folders and files alike.
				Assert.Throws<IOException>(() => utility.CopyDirectoryThreadSafe(source, Path.Combine(root, "copy"), false));
				Assert.Throws<IOException>(() => utility.CopyFileThreadSafe(original, file, false));
				utility.CopyDirectoryThreadSafe(source, Path.Combine(root, "copy"), true);
				utility.CopyFileThreadSafe(original, file, true);

				// Both targets now hold the new content "2".
				Assert.Equal("22", File.ReadAllText(copy) + File.ReadAllText(file));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		/// <summary>
		/// Its callbacks record into Seen; Ended is set on result or error but not on abort.
		/// </summary>
		private class Probe : SafeThread<int>
		{
			public readonly List<object> Seen = new List<object>();
			public readonly ManualResetEvent Ended = new ManualResetEvent(false);

			public Probe(TaskDelegate<int> task, params object[] args) : base(task, args)
			{
				OnComplete = result => Note(result, true);
				OnError = exception => Note(exception, true);
				OnAbort = () => Note("aborted", false);
			}

			private void Note(object seen, bool ended)
			{
				lock (Seen) Seen.Add(seen);
				if (ended) Ended.Set();
			}
		}

		[Fact]
		public void ASafeThreadStartsOnceAndHandsOnItsTasksResultOrException()
		{
			var done = new Probe(args => (int) args[0] + 1, 41);
			var error = new InvalidOperationException();
			var failed = new Probe(args => { throw error; });

			// Start returns true on the first start.
			Assert.True(done.Start() && failed.Start());
			Assert.True(done.Ended.WaitOne(5000) && failed.Ended.WaitOne(5000));
			// Starting a thread that has already run returns false.
			Assert.False(done.Start());
			Assert.Equal(new object[] {42}, done.Seen);
			Assert.Equal(new object[] {error}, failed.Seen);
			Assert.False(failed.IsRunning);
		}

		[Fact]
		public void AbortingARunningSafeThreadRunsOnAbortAndNotOnComplete()
		{
			var running = new ManualResetEvent(false);
			// After signalling, the task blocks forever, so only Abort ends it.
			var probe = new Probe(args => { running.Set(); Thread.Sleep(Timeout.Infinite); return 0; });
			probe.Start();
			Assert.True(running.WaitOne(5000));
			probe.Abort();

			Assert.True(probe.Ended.WaitOne(5000)); // OnError with the ThreadAbortException
			Assert.Contains("aborted", probe.Seen);
			// No int in Seen means OnComplete never ran.
			Assert.DoesNotContain(probe.Seen, seen => seen is int);
		}
	}
}
