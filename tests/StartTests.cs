/*
 * xUnit tests on a shared host fixture check that a start add-on is created after application
 * initialization and given the fixture's core, and that a separate program run prints its steps
 * and ends. LoadedAddOn blocks on a reset event until the loader reports the add-on, then fetches
 * its singleton, and Field reads public fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace PelviMex.Tests
{
	[Collection("host")]
	public class StartTests
	{
		private readonly HostFixture fixture;

		public StartTests(HostFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Waits until the add-on with this id has loaded, and gives its own instance.
		/// </summary>
		internal static object LoadedAddOn(ICore core, string id)
		{
			var loaded = new ManualResetEvent(false);
			// The callback only signals the event; if it never fires within 20 seconds, the test
			// fails and names the id.
			core.AddOnLoader.ExecuteOrSubscribeToAddition(new StringToIProcessUniqueIdentification(id), addOn => loaded.Set());
			Assert.True(loaded.WaitOne(TimeSpan.FromSeconds(20)), id + " did not load");
			return core.AddOnLoader.GetLoadedAddOnSingletonById(new StringToIProcessUniqueIdentification(id));
		}

		internal static T Field<T>(object instance, string name)
		{
			// GetField returns null for a missing or non-public name, so the GetValue call then
			// throws.
			return (T) instance.GetType().GetField(name).GetValue(instance);
		}

		[Fact]
		public void AnAddOnIsCreatedOnceItsGoalCompletesAndIsHandedItsHost()
		{
			var addOn = LoadedAddOn(fixture.Core, "StartAddOn.StartAddOn");

			Assert.True(Field<bool>(addOn, "CreatedAfterApplicationInitialized"));
			Assert.Same(fixture.Core, Field<AddOn.IHost>(addOn, "Host").Core);
			// This flag is polled rather than asserted at once, since it may be set after loading
			// is reported.
			CategoryAndViewTests.WaitUntil(() => Field<bool>(addOn, "AfterLoaded"), "OnAfterLoaded");
		}

		[Fact]
		public void TheProgramPrintsItsStepsLoadsItsAddOnsAndEndsWithItsInput()
		{
			using (var run = new ProgramRun(new Dictionary<string, string>(), new[] {"StartAddOn.dll"}))
			{
				// The captured output is the failure message, so a missed step shows what was
				// printed.
				Assert.True(run.WaitFor("host: add-on loaded: StartAddOn.StartAddOn"), run.Output);
				var output = run.End();

				Assert.Contains("host: GUI displayed", output);
				// TrimEnd drops trailing newlines so the last printed step can be matched.
				Assert.EndsWith("host: exited", output.TrimEnd());
			}
		}
	}
}
