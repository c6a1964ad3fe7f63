/*
 * Checks that plug-ins are loaded only when signed by the certificate PlugInSigner puts in the
 * loader's store. This covers downloaded add-ons, the notifications folder and the SoftwareTweaks
 * folder, both in the shared host and in a separate program run. Unsigned, changed and foreign
 * DLLs are refused, each with its own reason. IClassFixture makes one signer serve every test
 * here, so the certificates are made once and removed after the last test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PelviMex.Loader;
using PelviMex.Notifications;
using Xunit;

namespace PelviMex.Tests
{
	[Collection("host")]
	public class SignedPlugInTests : IClassFixture<PlugInSigner>
	{
		/// <summary>
		/// Refused and Reasons are parallel: the reason at index i is the one expected for the kind
		/// at index i.
		/// </summary>
		private static readonly string[] Refused = {"unsigned", "changed", "foreign"};
		/// <summary>
		/// The third reason embeds the store name that PlugInSigner reads from the loader.
		/// </summary>
		private static readonly string[] Reasons = {"Dll is not signed", "Certificate on dll is not valid", "Certificate on dll is not in the " + PlugInSigner.Store + "(LocalMachine) cert store."};
		private readonly ICore core;
		private readonly PlugInSigner signer;

		public SignedPlugInTests(HostFixture fixture, PlugInSigner signer)
		{
			core = fixture.Core;
			this.signer = signer;
		}

		private string InData(params string[] path)
		{
			return Path.Combine(new[] {core.Application.DataDirectory}.Concat(path).ToArray());
		}

		[Fact]
		public void ASignedDownloadedAddOnLoads()
		{
			// The signed copy is put in AddOnDownloaded and then loaded by its file name;
			// LoadedAddOn checks that SignedAddOn is present.
			signer.Write("SignedPlugIn", "signed", InData("AddOnDownloaded", "SignedPlugIn.dll"));
			core.AssemblyAndAddonLoader.BeginLoadingAddonsFromNewAssemblies(AssemblyLocation.AddOnDownloaded, new[] {"SignedPlugIn.dll"});

			StartTests.LoadedAddOn(core, "SignedPlugIn.SignedAddOn");
		}

		[Fact]
		public void UnsignedChangedAndForeignDownloadedAddOnsAreRefusedWithTheirReasons()
		{
			// Each kind is written as <kind>.dll, so names keeps the order of Refused and names[i]
			// lines up with Reasons[i].
			var names = Refused.Select(how => Path.GetFileName(signer.Write("SignedPlugIn", how, InData("AddOnDownloaded", how + ".dll")))).ToList();
			var was = Console.Out;
			var log = new StringWriter();
			// A synchronized writer keeps lines whole if the loader writes from several threads.
			// The original output is restored even if loading throws.
			Console.SetOut(TextWriter.Synchronized(log));
			try
			{
				core.AssemblyAndAddonLoader.BeginLoadingAddonsFromNewAssemblies(AssemblyLocation.AddOnDownloaded, names);
			}
			finally
			{
				Console.SetOut(was);
			}

			var lines = log.ToString().Split('\n');
			for (var i = 0; i < names.Count; i++)
			{
				Assert.Contains(lines, line => line.Contains("Assembly ") && line.Contains(names[i] + " failed to load") && line.Contains(Reasons[i]));
			}
			// Dynamic assemblies have no file location, so they are skipped before the check that
			// no refused DLL was loaded.
			Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic && names.Any(a.Location.EndsWith));
		}

		[Fact]
		public void SignedNotificationsAreCreatedWithTheRepositoryAndANewerVersionReplacesThemWhenTheFolderChanges()
		{
			var loader = core.NotificationLoader;
			var reloaded = new ConcurrentQueue<INotification>();
			// Every reload queues whatever notification has the id at that moment, or null, and
			// Until waits for the last non-null one.
			loader.NotificationsReloaded += () => reloaded.Enqueue(loader.GetNotificationById("SignedNotification"));
			var file = signer.Write("SignedPlugIn", "signed", InData(meldanix.models.properties.AppSetting.GetSetting("notifications.directory"), "SignedPlugIn.dll"));
			var first = Until(() => reloaded.LastOrDefault(n => n != null));

			// The private _repo field is read by reflection to show that the notification received
			// the loader's own repository instance.
			var repository = typeof(NotificationLoader).GetField("_repo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loader);
			Assert.Same(repository, StartTests.Field<object>(first, "Repository"));
			// Writing the second version over the same file triggers a reload. The test then waits
			// for a notification from an assembly with major version 2.
			signer.Write("SignedPlugInV2", "signed", file);
			Until(() => reloaded.LastOrDefault(n => n != null && Major(n) == 2));
		}

		[Fact]
		public void SignedTweaksThatCanRunAreKeptAndANewerVersionIsReloadedWhenTheFolderChanges()
		{
			var loader = core.SoftwareTweakLoader;
			var file = signer.Write("SignedPlugIn", "signed", InData("SoftwareTweaks", "SignedPlugIn.dll"));
			Until(() => loader.GetSoftwareTweakById("SignedTweak"));

			// IdleTweak reports CanRun false, so the loader does not keep it.
			Assert.Null(loader.GetSoftwareTweakById("IdleTweak"));
			signer.Write("SignedPlugInV2", "signed", file);
			// Until needs a non-null reference, so file serves as the sign that version 2 arrived.
			Until(() => Major(loader.GetSoftwareTweakById("SignedTweak")) == 2 ? file : null);
		}

		[Fact]
		public void AtTheStartTweaksAreCopiedAndSignedPlugInsLoadAndTheOthersAreRefusedWithTheirReasons()
		{
			// log.debug makes the AssemblyLoader's DEBUG reason lines appear in the output.
			var settings = new Dictionary<string, string> {{"log.debug", "true"}};
			Action<string> prepare = folder =>
			{
				// Each of the four kinds goes into both the program's SoftwareTweaks folder and
				// its Data/Notifications folder before the start.
				foreach (var how in Refused.Concat(new[] {"signed"}))
				{
					signer.Write("SignedPlugIn", how, Path.Combine(folder, "SoftwareTweaks", how + ".dll"));
					signer.Write("SignedPlugIn", how, Path.Combine(folder, "Data", "Notifications", how + ".dll"));
				}
			};
			using (var run = new ProgramRun(settings, new string[0], prepare))
			{
				Assert.True(run.WaitFor("host: running the UI queue"), run.Output);
				var output = run.End();
				var data = Path.Combine(run.Folder, "Data");

				// The start copies the tweaks into Data/SoftwareTweaks. Exactly one tweak and one
				// notification are created; IdleTweak's line starts with "created IdleTweak" and
				// so is not counted.
				Assert.True(File.Exists(Path.Combine(data, "SoftwareTweaks", "signed.dll")));
				Assert.Single(output.Split('\n'), line => line.StartsWith("plug-in: created SignedTweak"));
				Assert.Single(output.Split('\n'), line => line.StartsWith("plug-in: created SignedNotification"));
				for (var i = 0; i < Refused.Length; i++)
				{
					var reason = "DEBUG AssemblyLoader: " + Reasons[i];
					// Each refusal's DEBUG reason must be followed directly by the matching loader
					// line, and the tweak path is matched with the backslash it is printed with.
					Assert.Contains(reason + "\nERROR NotificationLoader: Failed to load '" + Path.Combine(data, "Notifications", Refused[i]) + ".dll'.", output);
					Assert.Contains(reason + "\nDEBUG AssemblyLoader: File not loaded: '" + data + "\\SoftwareTweaks\\" + Refused[i] + ".dll'", output);
				}
			}
		}

		private static int Major(object plugIn)
		{
			return plugIn.GetType().Assembly.GetName().Version.Major;
		}

		/// <summary>
		/// Polls found for up to 30 seconds and returns its first non-null result; otherwise it
		/// throws TimeoutException.
		/// </summary>
		private static T Until<T>(Func<T> found) where T : class
		{
			T result = null;
			if (!SpinWait.SpinUntil(() => (result = found()) != null, 30000))
			{
				throw new TimeoutException("The plug-in was not (re)loaded.");
			}
			return result;
		}
	}
}
