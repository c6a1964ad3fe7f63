/*
 * Checks that only one core can exist, which versions it accepts, and the order and timing in
 * which goals complete. Some tests read the goal lines that LoaderAddOn.Recorder noted in the
 * shared host. Others start a separate ProgramRun with their own settings and assert on its
 * console output. LateGoal gives each initializer a fresh goal type, so the host's own goals are
 * never initialized a second time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PelviMex.Goal;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// The core's creation and its goals; LoaderAddOn.Recorder notes each goal as it completes.
	/// </summary>
	[Collection("host")]
	public class GoalTests
	{
		private readonly ICore core;

		public GoalTests(HostFixture fixture)
		{
			core = fixture.Core;
		}

		// A goal of its own per initializer type T, initialized after the start.
		private class LateGoal<T> : GoalBase<LateGoal<T>>
		{
		}

		[Fact]
		public void ASecondCoreIsRefusedAndVersionsOfTheSameMajorUpToItsMinorAreCompatible()
		{
			// Beginning initialization again while a core exists throws, and Core.Instance stays
			// the same object.
			Assert.Throws<InvalidOperationException>(() => Core.BeginInitialization(new meldanix.CoreInitializer()));
			Assert.Same(core, Core.Instance);

			// These cases fit a core version of 1.20: the major must match exactly and the minor
			// may be at most 20, so 1.21, 2.0 and 0.20 are refused.
			Assert.True(core.IsCompatiableWithVersion(1, 20));
			Assert.True(core.IsCompatiableWithVersion(1, 3));
			Assert.False(core.IsCompatiableWithVersion(1, 21));
			Assert.False(core.IsCompatiableWithVersion(2, 0));
			Assert.False(core.IsCompatiableWithVersion(0, 20));
		}

		[Fact]
		public void ForTorritixVersionsBelow1_4AreRefused()
		{
			// With Customer overridden to torritix, LoaderAddOn reports 1.3 as incompatible and
			// 1.4 as compatible.
			using (var run = new ProgramRun(new Dictionary<string, string> {{"pcdroverrides:Customer", "torritix"}}, new[] {"LoaderAddOn.dll"}))
			{
				Assert.True(run.WaitFor("compatible with 1.3: False, 1.4: True"), run.Output);
			}
		}

		/// <summary>
		/// The recorder depends on AddOnMetaDataLoaded, so it exists only if that goal completed
		/// when metadata loading ended, before the host's milestones.
		/// </summary>
		[Fact]
		public void AddOnMetaDataLoadedAndThenEachHostGoalCompleteWhenTheirMilestoneIsReached()
		{
			// Seen waits up to 10 s for the GUIDisplayed line, and the first nine goal lines are
			// then compared in order.
			var goals = LoaderTests.Seen(core, "goal GUIDisplayed").Where(line => line.StartsWith("goal ")).Take(9);

			Assert.Equal(new[]
			{
				"goal PreEnumerationCompleted", "goal SystemInformationGathered", "goal SystemInformationRealTimeStarted",
				"goal SettingsInformationInitialized", "goal WarrantyInfoReady", "goal ApplicationInitialized", "goal GUIInitialized",
				"goal GUIFrameRenderedAMomentAgo", "goal GUIDisplayed"
			}, goals);
		}

		[Fact]
		public void AGoalWhoseMilestoneWasReachedCompletesAtOnceTheOthersWaitAndEachIsInitializedOnce()
		{
			var initializers = new[]
			{
				typeof(PreEnumerationCompletedInitializer), typeof(SystemInformationGatheredInitializer),
				typeof(SystemInformationRealTimeStartedInitializer), typeof(ApplicationInitializedInitializer), typeof(GUIInitializedInitializer),
				typeof(GUIFrameRenderedAMomentAgoInitializer), typeof(GUIDisplayedInitializer), typeof(ApplicationExitInitiatedInitializer)
			};
			// By now every milestone except application exit has been reached, so each of those
			// goals completes as soon as it is initialized, while the exit goal stays open.
			foreach (var initializer in initializers)
			{
				var goal = (IGoal) typeof(LateGoal<>).MakeGenericType(initializer)
					.GetMethod("InitializeInstance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
					.Invoke(null, new[] {Activator.CreateInstance(initializer)});
				Assert.True(goal.IsComplete == (initializer != typeof(ApplicationExitInitiatedInitializer)), initializer.Name);
			}

			// The host has already initialized ApplicationInitialized, so a second initialization
			// throws.
			Assert.Throws<InvalidOperationException>(() => ApplicationInitialized.InitializeInstance(new ApplicationInitializedInitializer()));
		}

		[Fact]
		public void ForcedLoadingCompletesEveryGoalButTheExitAtOnceWhichCompletesOnExit()
		{
			// With force.load.addons, every goal except ApplicationExitInitiated is already
			// complete when LoaderAddOn starts, listed in the order the add-on prints them.
			using (var run = new ProgramRun(new Dictionary<string, string> {{"force.load.addons", "true"}}, new[] {"LoaderAddOn.dll"}))
			{
				Assert.True(run.WaitFor("LoaderAddOn: complete at start"), run.Output);
				Assert.Contains("complete at start: PreEnumerationCompleted,SystemInformationGathered,SystemInformationRealTimeStarted," +
				                "SettingsInformationInitialized,ApplicationInitialized,GUIInitialized,GUIFrameRenderedAMomentAgo," +
				                "GUIDisplayed,WarrantyInfoReady;", run.Output);
				var output = run.End();
				// Only the output after the input-ended line is searched, which checks that the
				// exit goal completes after the host's input ends.
				Assert.Contains("LoaderAddOn: goal ApplicationExitInitiated", output.Substring(output.IndexOf("host: input ended")));
			}
		}

		[Fact]
		public void FindByIdFindsARegisteredGoal()
		{
			// Goals are found by their full type name; an unknown name gives null.
			Assert.Same(ApplicationInitialized.Instance, core.Goals.FindById(new StringToIProcessUniqueIdentification("PelviMex.ApplicationInitialized")));
			Assert.Null(core.Goals.FindById(new StringToIProcessUniqueIdentification("PelviMex.NoSuchGoal")));
		}
	}
}
