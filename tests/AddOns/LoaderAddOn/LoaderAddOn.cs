/*
 * Test add-ons for the add-on loader, all built on Base, which stores the host it is handed and
 * sets AfterLoaded when OnAfterLoaded runs. Base also notes each disposal into Recorder.Seen.
 * Recorder is created once add-on metadata is loaded. It subscribes to tracking triggers, to
 * AddOnLoaded, to Late's addition and to the goals not yet complete, so Seen shows the order in
 * which the loader acted. The remaining classes vary one loader input apiece: refusing or throwing
 * in SetHost, several Dependencies attributes, a version, no proxy, observation mode, non-public
 * access, or no [Singleton] at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelviMex;
using PelviMex.AddOn;

namespace LoaderAddOn
{
	/// <summary>
	/// Base of the loader's test add-ons (not itself an add-on: no [Singleton]).
	/// </summary>
	public abstract class Base : ISingleton, ITypeIsIdentity
	{
		/// <summary>
		/// Holds the host passed to SetHost; stays null when an override does not store it.
		/// </summary>
		public IHost Host;
		public bool AfterLoaded;

		/// <summary>
		/// Returning true accepts the host; Refusing and Throwing override this to return false or
		/// throw instead.
		/// </summary>
		public virtual bool SetHost(IHost host)
		{
			Host = host;
			return true;
		}

		public virtual bool ObservationMode
		{
			get { return false; }
		}

		public virtual void OnAfterLoaded()
		{
			AfterLoaded = true;
		}

		public void Dispose()
		{
			// Disposal is noted in the shared Seen list, so disposals of different add-ons appear
			// in one ordered record.
			Recorder.Note(GetType().Name + " disposed");
		}
	}

	/// <summary>
	/// Created when add-on loading begins, before the host's milestones: notes (in Seen) each goal
	/// as it completes, the tracking triggers, AddOnLoaded, the addition of Late; prints which
	/// goals were complete at its creation and the core's answers for versions 1.3 and 1.4.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(AddOnMetaDataLoaded))]
	public class Recorder : Base
	{
		public static readonly List<string> Seen = new List<string>();

		public Recorder()
		{
			var core = Core.Instance;
			// Only payloads that are TriggerInfo are noted, as the reason followed by the id's
			// name; other submitted data passes unnoted.
			core.DataRedistributor.DataCollated += datas =>
			{
				foreach (var trigger in datas.Select(d => d.Data).OfType<TriggerInfo>())
				{
					Note(trigger.Reason + " " + trigger.Id.Name);
				}
			};
			core.AddOnLoader.AddOnLoaded += addOn => Note("loaded " + MissingInterfaceHandler2.GetProcessUniqueId(addOn));
			// The addition is looked up by the full type name string of Late.
			core.AddOnLoader.ExecuteOrSubscribeToAddition(new StringToIProcessUniqueIdentification("LoaderAddOn.Late"),
				addOn => Note("added " + MissingInterfaceHandler2.GetProcessUniqueId(addOn)));
			var goals = new[]
			{
				PreEnumerationCompleted.Instance, SystemInformationGathered.Instance, SystemInformationRealTimeStarted.Instance,
				SettingsInformationInitialized.Instance, ApplicationInitialized.Instance, GUIInitialized.Instance,
				GUIFrameRenderedAMomentAgo.Instance, GUIDisplayed.Instance, WarrantyInfoReady.Instance, ApplicationExitInitiated.Instance
			};
			// Goals for which the call returns true are listed as complete at start; for the
			// others, the callback later notes the goal both in Seen and on the console.
			var complete = goals.Where(goal => goal.IfNotCompleteSubscribe(done =>
				{
					Note("goal " + done.GetType().Name);
					Console.WriteLine("LoaderAddOn: goal " + done.GetType().Name);
				}))
				.Select(goal => goal.GetType().Name).ToArray();
			// The version answers go only to the console, not into Seen.
			Console.WriteLine("LoaderAddOn: complete at start: {0}; compatible with 1.3: {1}, 1.4: {2}",
				string.Join(",", complete), core.IsCompatiableWithVersion(1, 3), core.IsCompatiableWithVersion(1, 4));
		}

		/// <summary>
		/// Locks Seen because notes come from event and goal callbacks that may run on other
		/// threads than the constructor.
		/// </summary>
		public static void Note(string line)
		{
			lock (Seen) Seen.Add(line);
		}

		/// <summary>
		/// The dependency sits on this override, not on the class; the note records whether
		/// GUIDisplayed was complete when it ran. Base is not called, so AfterLoaded stays false.
		/// </summary>
		[Dependencies(typeof(GUIDisplayed))]
		public override void OnAfterLoaded()
		{
			Note("after loaded, GUI displayed: " + GUIDisplayed.Instance.IsComplete);
		}
	}

	[Singleton, Dependencies(typeof(PreEnumerationCompleted))]
	public class Refusing : Base
	{
		/// <summary>
		/// Refuses the host without storing it, so Host stays null.
		/// </summary>
		public override bool SetHost(IHost host)
		{
			return false;
		}
	}

	[Singleton, Dependencies(typeof(PreEnumerationCompleted))]
	public class Throwing : Base
	{
		public override bool SetHost(IHost host)
		{
			// Throws instead of returning, so the loader's exception path for SetHost is taken.
			throw new InvalidOperationException("refused");
		}
	}

	/// <summary>
	/// Two Dependencies attributes name three goals in all.
	/// </summary>
	[Singleton, SingletonVersion("1.2")]
	[Dependencies(typeof(GUIInitialized))]
	[Dependencies(typeof(PreEnumerationCompleted), typeof(GUIDisplayed))]
	public class Late : Base, ILabeled
	{
		/// <summary>
		/// Evaluated during construction, so this is true only if all three goals were complete
		/// before Late was created.
		/// </summary>
		public readonly bool DependenciesComplete =
			GUIInitialized.Instance.IsComplete && PreEnumerationCompleted.Instance.IsComplete && GUIDisplayed.Instance.IsComplete;

		public string Label
		{
			get { return "late"; }
		}
	}

	/// <summary>
	/// No Dependencies attribute; only the proxy requirement is turned off.
	/// </summary>
	[Singleton, ProxyRequirements(false)]
	public class Unproxied : Base, ILabeled
	{
		public string Label
		{
			get { return "unproxied"; }
		}
	}

	/// <summary>
	/// Known but never created: it waits on the exit, which creates no add-on.
	/// </summary>
	[Singleton, SingletonVersion("3"), Dependencies(typeof(ApplicationExitInitiated))]
	public class Waiting : Base
	{
	}

	[Singleton]
	public class Observing : Base
	{
		/// <summary>
		/// The only class here reporting true.
		/// </summary>
		public override bool ObservationMode
		{
			get { return true; }
		}
	}

	/// <summary>
	/// Marked [Singleton] but not public.
	/// </summary>
	[Singleton]
	class Hidden : Base
	{
	}

	/// <summary>
	/// No [Singleton] attribute.
	/// </summary>
	public class Plain : Base
	{
	}
}
