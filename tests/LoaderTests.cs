/*
 * Checks how the loader picks add-on files, creates add-ons once their goals complete, proxies
 * them, finds them by id and replaces them. Tests against the shared host read state through
 * StartTests helpers and the Seen list of LoaderAddOn.Recorder. Tests that need other settings or
 * files start a separate ProgramRun and inspect its output. The last test loads LoaderSwap1.dll
 * and then LoaderSwap2.dll into the shared host and checks which add-ons the second load replaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PelviMex.AddOn;
using PelviMex.Loader;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// Loading add-ons from AddOns/ (LoaderAddOn.dll, Loader*AddOn.dll) and later from TestAddOns/
	/// (LoaderSwap1.dll, LoaderSwap2.dll).
	/// </summary>
	[Collection("host")]
	public class LoaderTests
	{
		private readonly ICore core;

		public LoaderTests(HostFixture fixture)
		{
			core = fixture.Core;
		}

		private static IProcessUniqueIdentification Id(string id)
		{
			return new StringToIProcessUniqueIdentification(id);
		}

		/// <summary>
		/// What LoaderAddOn.Recorder noted, once it holds the line (or after 10 s).
		/// </summary>
		internal static List<string> Seen(ICore core, string line)
		{
			// Seen waits up to 10 s for the line without failing on timeout, then returns a copy
			// taken under the list's lock; callers assert on that copy.
			var seen = StartTests.Field<List<string>>(StartTests.LoadedAddOn(core, "LoaderAddOn.Recorder"), "Seen");
			SpinWait.SpinUntil(() => { lock (seen) return seen.Contains(line); }, 10000);
			lock (seen) return seen.ToList();
		}

		[Fact]
		public void OnlyExportedSingletonTypesLoadAndFileNamesWithDscOrLttAreLeftOut()
		{
			StartTests.LoadedAddOn(core, "LoaderAddOn.Recorder");
			var ids = core.AddOnLoader.GetAllLoadedAddonIds().Select(id => id.Id).ToList();

			// Under the default customer, files named with Inc load while Dsc and Ltt names are
			// left out; none of the LoaderAddOn types listed after them is loaded.
			Assert.Contains("LoaderIncAddOn.Filtered", ids);
			Assert.DoesNotContain("LoaderDscAddOn.Filtered", ids);
			Assert.DoesNotContain("LoaderLttAddOn.Filtered", ids);
			Assert.DoesNotContain("LoaderAddOn.Hidden", ids);
			Assert.DoesNotContain("LoaderAddOn.Plain", ids);
			Assert.DoesNotContain("LoaderAddOn.Base", ids);
			Assert.DoesNotContain("LoaderAddOn.Waiting", ids);
			Assert.DoesNotContain("LoaderAddOn.Refusing", ids);
		}

		[Fact]
		public void ForDellFileNamesWithIncOrLttAreLeftOutAndSkippedIdsDoNotLoad()
		{
			// For dell the filter changes: Inc and Ltt files are left out, Dsc loads, and
			// skip.addons stops LoaderAddOn.Unproxied from loading.
			var settings = new Dictionary<string, string> {{"pcdroverrides:Customer", "dell"}, {"skip.addons", "LoaderAddOn.Unproxied"}};
			var dlls = new[] {"LoaderAddOn.dll", "LoaderIncAddOn.dll", "LoaderDscAddOn.dll", "LoaderLttAddOn.dll"};
			// The folder's path holds the filtered words too: only the file's name counts.
			using (var run = new ProgramRun(settings, dlls, null, "pelvimex-run-inc-ltt-"))
			{
				Assert.True(run.WaitFor("host: pre-enumeration finished"), run.Output);
				var output = run.End();

				Assert.Contains("loaded: LoaderDscAddOn.Filtered", output);
				Assert.Contains("loaded: LoaderAddOn.Recorder", output);
				Assert.DoesNotContain("loaded: LoaderIncAddOn", output);
				Assert.DoesNotContain("loaded: LoaderLttAddOn", output);
				Assert.DoesNotContain("loaded: LoaderAddOn.Unproxied", output);
			}
		}

		[Fact]
		public void AnAddOnIsCreatedOnceAllItsGoalsAreCompleteAndItsMethodsOnceTheirs()
		{
			var late = StartTests.LoadedAddOn(core, "LoaderAddOn.Late");
			// Seen waits until the after-loaded line exists, so both creation and OnAfterLoaded
			// have run before the checks.
			var seen = Seen(core, "after loaded, GUI displayed: True");

			Assert.True(StartTests.Field<bool>(late, "DependenciesComplete"));
			Assert.Same(core, StartTests.Field<IHost>(late, "Host").Core);
			Assert.Contains("added LoaderAddOn.Late", seen);
			Assert.Contains("loaded LoaderAddOn.Late", seen);
			Assert.Contains("after loaded, GUI displayed: True", seen);
			Assert.Contains("goal PreEnumerationCompleted", seen);
		}

		[Fact]
		public void LoadedAddOnsAreFoundByIdVersionAndClassName()
		{
			var late = StartTests.LoadedAddOn(core, "LoaderAddOn.Late");
			var external = core.AddOnLoader.GetLoadedAddOnById(Id("LoaderAddOn.Late"));
			ITypeProvider added = null;
			// Late is already loaded, so the callback runs at once with the same provider that
			// GetLoadedAddOnById returns.
			core.AddOnLoader.ExecuteOrSubscribeToAddition(Id("LoaderAddOn.Late"), addOn => added = addOn);

			Assert.Same(external, added);
			Assert.Equal("LoaderAddOn.Late", external.ProvideType<IProcessUniqueIdentification>().Id);
			Assert.Same(late, core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderAddOn.Late")));
			Assert.Null(core.AddOnLoader.GetLoadedAddOnById(Id("LoaderAddOn.None")));
			Assert.Null(core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderAddOn.None")));
			// The version string comes from each add-on's metadata; Recorder has none, so it gives
			// null, just as an unknown id does.
			Assert.Equal("1.2", core.AddOnLoader.GetAddOnVersionStringById(Id("LoaderAddOn.Late")));
			Assert.Null(core.AddOnLoader.GetAddOnVersionStringById(Id("LoaderAddOn.Recorder")));
			Assert.Null(core.AddOnLoader.GetAddOnVersionStringById(Id("LoaderAddOn.None")));
			Assert.Equal("3", core.AddOnLoader.GetAddOnVersionStringById(Id("LoaderAddOn.Waiting")));
			// A class name maps to its id; an unknown class gives null.
			Assert.Equal("LoaderAddOn.Late", core.AddOnLoader.AttemptGetIdFromClassName("LoaderAddOn.Late").Id);
			Assert.Equal("LoaderAddOn.Unproxied", core.AddOnLoader.AttemptGetIdFromClassName("LoaderAddOn.Unproxied").Id);
			Assert.Null(core.AddOnLoader.AttemptGetIdFromClassName("LoaderAddOn.None"));
		}

		[Fact]
		public void AnAddOnThatRefusesOrFailsItsHostIsDisposedUnloadedAndReported()
		{
			// Each rejection line is awaited before the checks; both Throwing and Refusing end up
			// disposed and absent, and only Recorder, not Refusing, is noted as a non-alert
			// add-on.
			var seen = Seen(core, "AddOnRejectedLoading _LoaderAddOn_Throwing");

			Assert.Contains("AddOnRejectedLoading _LoaderAddOn_Throwing", seen);
			Assert.Contains("Throwing disposed", seen);
			Assert.Null(core.AddOnLoader.GetLoadedAddOnById(Id("LoaderAddOn.Throwing")));
			seen = Seen(core, "AddOnRejectedLoading _LoaderAddOn_Refusing");
			Assert.Contains("Refusing disposed", seen);
			Assert.Null(core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderAddOn.Refusing")));
			Assert.Contains("NonAlertAddOn _LoaderAddOn_Recorder", seen);
			Assert.DoesNotContain("NonAlertAddOn _LoaderAddOn_Refusing", seen);
		}

		[Fact]
		public void AnIdThatTwoAssembliesExportLoadsOnceAndTheOtherIsLogged()
		{
			var here = AppDomain.CurrentDomain.BaseDirectory;
			// Both swap assemblies are copied into the run's AddOns folder before it starts, so
			// two assemblies export LoaderSwap.Swapped.
			Action<string> prepare = folder =>
			{
				foreach (var dll in new[] {"LoaderSwap1.dll", "LoaderSwap2.dll"})
				{
					File.Copy(Path.Combine(here, "TestAddOns", dll), Path.Combine(folder, "AddOns", dll));
				}
			};
			using (var run = new ProgramRun(new Dictionary<string, string>(), new string[0], prepare))
			{
				Assert.True(run.WaitFor("host: running the UI queue"), run.Output);
				var output = run.End();

				// Exactly one load line appears for that id; the other export is reported as
				// unreadable metadata.
				Assert.Single(output.Split('\n'), line => line.StartsWith("host: add-on loaded: LoaderSwap.Swapped"));
				Assert.Contains("AddOn metadata could not be read for AddOn Type.AssemblyQualifiedName:LoaderSwap.Swapped", output);
			}
		}

		[Fact]
		public void AddOnsAreProxiedUnlessTheyOptOutAndWhatCallersGetForwardsToThem()
		{
			var late = StartTests.LoadedAddOn(core, "LoaderAddOn.Late");
			var proxied = core.AddOnLoader.GetLoadedAddOnById(Id("LoaderAddOn.Late"));
			var unproxiedAddOn = StartTests.LoadedAddOn(core, "LoaderAddOn.Unproxied");
			var unproxied = core.AddOnLoader.GetLoadedAddOnById(Id("LoaderAddOn.Unproxied"));

			// A proxied add-on hands out a forwarding object rather than itself, and that object
			// has a replacement notifier; one that opts out is handed out directly and has no
			// notifier.
			Assert.Equal("late", proxied.ProvideType<ILabeled>().Label);
			Assert.NotSame(late, proxied.ProvideType<ILabeled>());
			Assert.NotNull(proxied.ProvideType<IProxyAddOnReplacementNotifier>());
			Assert.Same(unproxiedAddOn, unproxied.ProvideType<ILabeled>());
			Assert.Null(unproxied.ProvideType<IProxyAddOnReplacementNotifier>());
		}

		[Fact]
		public void AnObservingAddOnHoldsBackItsLoadedNotificationsUntilItLeavesObservationOnce()
		{
			var observing = StartTests.LoadedAddOn(core, "LoaderAddOn.Observing");
			// While the add-on observes, its loaded notification is held back and OnAfterLoaded
			// has not run.
			Assert.DoesNotContain("loaded LoaderAddOn.Observing", Seen(core, "goal GUIDisplayed"));
			Assert.False(StartTests.Field<bool>(observing, "AfterLoaded"));
			var host = StartTests.Field<IHost>(observing, "Host");

			// Leaving observation releases both; leaving a second time throws.
			host.LeaveObservationMode();

			Assert.Contains("loaded LoaderAddOn.Observing", Seen(core, "loaded LoaderAddOn.Observing"));
			Assert.True(StartTests.Field<bool>(observing, "AfterLoaded"));
			Assert.Throws<Exception>(() => host.LeaveObservationMode());
		}

		[Fact]
		public void LoaderCallsOutOfOrderAreRefused()
		{
			var loader = (IAssemblyAndAddonLoaderPrivate) core.AssemblyAndAddonLoader;
			// The running loader has already taken these steps, so calling any of them again is
			// refused.
			Assert.Throws<InvalidOperationException>(() => loader.SetAddOnProcessUniqueIdentitiesToSkipLoading(new IProcessUniqueIdentification[0]));
			Assert.Throws<InvalidOperationException>(() => loader.BeginLoadingMetadataFromAssemblies());
			Assert.Throws<InvalidOperationException>(() => loader.BeginLoadingAddOns());

			// A fresh loader made through its non-public constructor has not read metadata, so
			// loading add-ons is refused before that step.
			var fresh = (IAssemblyAndAddonLoaderPrivate) Activator.CreateInstance(loader.GetType(), true);
			Assert.Throws<InvalidOperationException>(() => fresh.BeginLoadingAddOns());
			Assert.Throws<InvalidOperationException>(() => fresh.BeginLoadingAddonsFromNewAssemblies(AssemblyLocation.TestAddOns, new string[0]));
		}

		[Fact]
		public void ANewAssemblyLoadsItsAddOnsAndAHigherVersionReplacesOnlyAProxiedOneInPlace()
		{
			StartTests.LoadedAddOn(core, "LoaderAddOn.Recorder");
			var loader = core.AssemblyAndAddonLoader;
			// Loads version 1 of the swap add-ons; their instances and the Swapped proxy's
			// interfaces are kept to compare after the swap.
			loader.BeginLoadingAddonsFromNewAssemblies(AssemblyLocation.TestAddOns, new[] {"LoaderSwap1.dll"});
			var swapped = StartTests.LoadedAddOn(core, "LoaderSwap.Swapped");
			var kept = StartTests.LoadedAddOn(core, "LoaderSwap.Kept");
			var fixedAddOn = StartTests.LoadedAddOn(core, "LoaderSwap.Fixed");
			var refused = StartTests.LoadedAddOn(core, "LoaderSwap.Refused");
			var watching = StartTests.LoadedAddOn(core, "LoaderSwap.Watching");
			var label = core.AddOnLoader.GetLoadedAddOnById(Id("LoaderSwap.Swapped")).ProvideType<ILabeled>();
			var content = core.AddOnLoader.GetLoadedAddOnById(Id("LoaderSwap.Swapped")).ProvideType<IMutableContent>();
			var told = false;
			core.AddOnLoader.GetLoadedAddOnById(Id("LoaderSwap.Swapped")).ProvideType<IProxyAddOnReplacementNotifier>()
				.SubscribeToReplacementNotification(() => told = true);
			Assert.Equal("LoaderSwap1", label.Label);

			// Console output is captured to catch the logged refusal to re-create the non-proxied
			// add-on.
			var log = new StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			try
			{
				loader.BeginLoadingAddonsFromNewAssemblies(AssemblyLocation.TestAddOns, new[] {"LoaderSwap2.dll"});
			}
			finally
			{
				Console.SetOut(console);
			}

			// The interfaces held from before now reach the new instance: the label changes, the
			// content is carried over, the subscriber is told, the old instance is disposed and
			// the version reads 2.
			Assert.Equal("LoaderSwap2", label.Label);
			Assert.False(content.IsContentEmpty);
			Assert.True(told);
			Assert.True(StartTests.Field<bool>(swapped, "Disposed"));
			Assert.Equal("2", core.AddOnLoader.GetAddOnVersionStringById(Id("LoaderSwap.Swapped")));
			// Kept keeps its instance yet reports version 2.
			Assert.Same(kept, core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderSwap.Kept")));
			Assert.Equal("2", core.AddOnLoader.GetAddOnVersionStringById(Id("LoaderSwap.Kept")));
			// Fixed is not proxied, so it is neither replaced nor disposed, and the attempt is
			// logged.
			Assert.Same(fixedAddOn, core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderSwap.Fixed")));
			Assert.False(StartTests.Field<bool>(fixedAddOn, "Disposed"));
			Assert.Contains("Disallowed attempt to re-create non-proxied addon", log.ToString());
			// A replacement that refuses its host, or observes, leaves the original in place.
			Assert.Same(refused, core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderSwap.Refused")));
			Assert.Equal("LoaderSwap1", core.AddOnLoader.GetLoadedAddOnById(Id("LoaderSwap.Refused")).ProvideType<ILabeled>().Label);
			Assert.Same(watching, core.AddOnLoader.GetLoadedAddOnSingletonById(Id("LoaderSwap.Watching")));
			Assert.False(StartTests.Field<bool>(watching, "Disposed"));
		}
	}
}
