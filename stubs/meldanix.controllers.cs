// Stand-in for the host application's controllers (meldanix.controllers): the main controller
// with its start-up milestones, its exit and the page it shows; the view controller, whose work
// queue the UI thread runs; and the flags the user sets by dismissing add-ons.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using meldanix.models.scriptlet.controller;
using meldanix.models.sysinfo;
using PelviMex;

namespace meldanix.controllers
{
	/// <summary>
	/// The host's main controller. The host's start creates it once, before it starts the core,
	/// on the thread that will run the UI queue.
	/// </summary>
	public class MainController
	{
		static MainController instance;
		readonly object exitSync = new object();

		public MainController()
		{
			EnumerationManager = new EnumerationManager();
			InitializationManager = new InitializationManager();
			ViewController = new ViewController();
			if (Interlocked.CompareExchange(ref instance, this, null) != null)
			{
				throw new InvalidOperationException("The main controller exists already: the host creates it once.");
			}
		}

		public static MainController Instance
		{
			get
			{
				var created = instance;
				if (created == null)
				{
					throw new InvalidOperationException("The host has not created its main controller yet.");
				}
				return created;
			}
		}

		public EnumerationManager EnumerationManager { get; private set; }
		public InitializationManager InitializationManager { get; private set; }
		public ViewController ViewController { get; private set; }

		public event Action InitiatedExit;

		public bool ExitInitiated { get; private set; }

		/// <summary>
		/// Host side: the program is to exit. Sets ExitInitiated, then raises InitiatedExit; only
		/// the first call does anything.
		/// </summary>
		public void InitiateExit()
		{
			lock (exitSync)
			{
				if (ExitInitiated)
				{
					return;
				}
				ExitInitiated = true;
			}
			var initiatedExit = InitiatedExit;
			if (initiatedExit != null) initiatedExit();
		}

		/// <summary>
		/// The page the window shows now (the UI element of a page add-on), null before any.
		/// </summary>
		public object CurrentPage { get; private set; }

		public void SetPage(object page)
		{
			CurrentPage = page;
			Console.WriteLine("page shown: " + Describe(page));
		}

		public void QueueAsynchronousProcess(ExecuteOperationDelegate process)
		{
			ViewController.QueueAsynchronousProcess(process);
		}

		static string Describe(object page)
		{
			if (page == null)
			{
				return "(none)";
			}
			var type = page.GetType().FullName;
			var text = page.ToString();
			return text == type ? type : type + " \"" + text + "\"";
		}
	}

	/// <summary>
	/// The window's work queue: the UI thread is the thread that runs it (RunQueue), and until
	/// RunQueue is called, the thread that created the controller.
	/// </summary>
	public class ViewController
	{
		readonly BlockingCollection<ExecuteOperationDelegate> queue = new BlockingCollection<ExecuteOperationDelegate>();
		volatile Thread uiThread = Thread.CurrentThread;

		public bool InvokeRequired()
		{
			return Thread.CurrentThread != uiThread;
		}

		/// <summary>
		/// Queues the work for the UI thread, which runs it after the work queued before it. Once
		/// the queue has stopped, work is dropped with a line on the console.
		/// </summary>
		public void QueueAsynchronousProcess(ExecuteOperationDelegate process)
		{
			if (process == null)
			{
				throw new ArgumentNullException("process");
			}
			try
			{
				queue.Add(process);
			}
			catch (InvalidOperationException)
			{
				Console.WriteLine("UI queue stopped, work dropped: " + process.Method);
			}
		}

		/// <summary>
		/// Host side: runs the queued work on this thread, which becomes the UI thread, until
		/// StopQueue; what was queued before the stop still runs. Work that throws is reported on
		/// the console and the queue goes on.
		/// </summary>
		public void RunQueue()
		{
			uiThread = Thread.CurrentThread;
			foreach (var process in queue.GetConsumingEnumerable())
			{
				try
				{
					process();
				}
				catch (Exception ex)
				{
					Console.WriteLine("UI work failed: " + ex);
				}
			}
		}

		/// <summary>
		/// Host side: RunQueue returns once the work queued so far has run.
		/// </summary>
		public void StopQueue()
		{
			queue.CompleteAdding();
		}
	}

	/// <summary>
	/// The host's hardware enumeration milestones. The host raises each once, in order (an
	/// enumeration may finish again); each Raise sets its flag or state, then fires its event.
	/// </summary>
	public class EnumerationManager
	{
		public event EventHandler OnPreEnumerationFinished;
		public event EventHandler<EnumerationFinishedEventArgs> OnEnumerationFinished;
		public event EventHandler OnRealTimeStarted;

		public bool HasPreEnumerationFinished { get; private set; }
		public EnumerationState MachineEnumeratedState { get; private set; }
		public bool HasRealTimeStarted { get; private set; }

		public void RaisePreEnumerationFinished()
		{
			HasPreEnumerationFinished = Milestone.Reach(HasPreEnumerationFinished, "pre-enumeration finished");
			Milestone.Fire(OnPreEnumerationFinished, this);
		}

		public void RaiseEnumerationFinished(EnumerationState state)
		{
			MachineEnumeratedState = state;
			var handler = OnEnumerationFinished;
			if (handler != null) handler(this, new EnumerationFinishedEventArgs());
		}

		public void RaiseRealTimeStarted()
		{
			HasRealTimeStarted = Milestone.Reach(HasRealTimeStarted, "real time started");
			Milestone.Fire(OnRealTimeStarted, this);
		}
	}

	/// <summary>
	/// The host's initialization milestones, raised once each, in order, like EnumerationManager's.
	/// </summary>
	public class InitializationManager
	{
		public event EventHandler OnApplicationInitialized;
		public event EventHandler OnGUIInitialized;
		public event EventHandler OnGUIFrameRenderedAMomentAgo;
		public event EventHandler OnGUIDisplayed;

		public bool HasApplicationInitialized { get; private set; }
		public bool HasGUIInitialized { get; private set; }
		public bool HasGUIFrameRenderedAMomentAgo { get; private set; }
		public bool HasGUIDisplayed { get; private set; }

		public void RaiseApplicationInitialized()
		{
			HasApplicationInitialized = Milestone.Reach(HasApplicationInitialized, "application initialized");
			Milestone.Fire(OnApplicationInitialized, this);
		}

		public void RaiseGUIInitialized()
		{
			HasGUIInitialized = Milestone.Reach(HasGUIInitialized, "GUI initialized");
			Milestone.Fire(OnGUIInitialized, this);
		}

		public void RaiseGUIFrameRenderedAMomentAgo()
		{
			HasGUIFrameRenderedAMomentAgo = Milestone.Reach(HasGUIFrameRenderedAMomentAgo, "GUI frame rendered");
			Milestone.Fire(OnGUIFrameRenderedAMomentAgo, this);
		}

		public void RaiseGUIDisplayed()
		{
			HasGUIDisplayed = Milestone.Reach(HasGUIDisplayed, "GUI displayed");
			Milestone.Fire(OnGUIDisplayed, this);
		}
	}

	static class Milestone
	{
		public static bool Reach(bool reached, string name)
		{
			if (reached)
			{
				throw new InvalidOperationException("The milestone '" + name + "' was raised already.");
			}
			return true;
		}

		public static void Fire(EventHandler handler, object sender)
		{
			if (handler != null) handler(sender, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The user's "dismissed" flag of each add-on id, kept in Storage so that it survives a
	/// restart. Callbacks given with Get hear of changes to that id's flag, those given with
	/// AreAnyDismissed of changes to whether any flag is set.
	/// </summary>
	public static class DismissFlag
	{
		const string Prefix = "DismissFlag.";
		static readonly object sync = new object();
		static readonly Dictionary<string, List<Action>> idObservers = new Dictionary<string, List<Action>>();
		static readonly List<Action> anyObservers = new List<Action>();

		public static bool Get(string id, Action onChanged)
		{
			lock (sync)
			{
				if (onChanged != null)
				{
					List<Action> observers;
					if (!idObservers.TryGetValue(id, out observers))
					{
						idObservers.Add(id, observers = new List<Action>());
					}
					observers.Add(onChanged);
				}
				return Storage.GetValue(Prefix + id) == "true";
			}
		}

		public static bool AreAnyDismissed(Action onChanged)
		{
			lock (sync)
			{
				if (onChanged != null)
				{
					anyObservers.Add(onChanged);
				}
				return DismissedIds().Any();
			}
		}

		/// <summary>
		/// Host side: the user dismissed the add-on id, or took the dismissal back.
		/// </summary>
		public static void Set(string id, bool dismissed)
		{
			Change(dismissed ? new[] { id } : new string[0], dismissed ? new string[0] : new[] { id });
		}

		public static void ResetAllDismissedFlags()
		{
			List<string> ids;
			lock (sync) ids = DismissedIds();
			Change(new string[0], ids);
		}

		static List<string> DismissedIds()
		{
			return Storage.KeysStartingWith(Prefix).Where(key => Storage.GetValue(key) == "true")
				.Select(key => key.Substring(Prefix.Length)).ToList();
		}

		static void Change(IEnumerable<string> toSet, IEnumerable<string> toClear)
		{
			var toTell = new List<Action>();
			lock (sync)
			{
				bool anyBefore = DismissedIds().Any();
				var changed = toSet.Where(id => Storage.GetValue(Prefix + id) != "true").ToList();
				changed.ForEach(id => Storage.WriteValue(Prefix + id, "true"));
				var cleared = toClear.Where(id => Storage.GetValue(Prefix + id) == "true").ToList();
				cleared.ForEach(id => Storage.Remove(Prefix + id));
				foreach (var id in changed.Concat(cleared))
				{
					List<Action> observers;
					if (idObservers.TryGetValue(id, out observers)) toTell.AddRange(observers);
				}
				if (anyBefore != DismissedIds().Any()) toTell.AddRange(anyObservers);
			}
			toTell.ForEach(observer => observer());
		}
	}
}
