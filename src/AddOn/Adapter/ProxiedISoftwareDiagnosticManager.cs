/*
 * Wraps an ISoftwareDiagnosticManager and forwards loading, fix runs, abort, state and diagnostic
 * queries to the implementation held by the base. Its RunStateChanged and DiagAdded events are
 * re-raised from the proxy's own events. The class does not implement IProxy, and events are
 * subscribed only on the manager given to the constructor.
 */
namespace PelviMex.AddOn.Adapter {
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Wrapper around <see cref="ISoftwareDiagnosticManager"/> implementation.
	/// </summary>
	internal class ProxiedISoftwareDiagnosticManager : ProxiedInterface<ISoftwareDiagnosticManager>, ISoftwareDiagnosticManager {

		public ProxiedISoftwareDiagnosticManager(ISoftwareDiagnosticManager implementation) : base(implementation) {
			SubscribeToEvents(implementation);
		}

		#region ISoftwareDiagnosticManager

			public void LoadDiagnostics() { Implementation.LoadDiagnostics(); }

			public void RunFixActions(IEnumerable<IFixAction> fixes) { Implementation.RunFixActions(fixes); }

			public void Abort() { Implementation.Abort(); }

			public int Progress { get { return Implementation.Progress; } }

			public SoftwareDiagnosticState ManagerState { get { return Implementation.ManagerState; } }

			public bool AreDiagsRunning { get { return Implementation.AreDiagsRunning; } }

			public bool AreFixesRunning { get { return Implementation.AreFixesRunning; } }

			/// <summary>
			/// Returns the implementation's sequence object as it is; no copy is made here, so
			/// enumeration follows whatever that sequence yields.
			/// </summary>
			public IEnumerable<ITypeProvider> Diagnostics { get { return Implementation.Diagnostics; } }

			public IEnumerable<ITypeProvider> DiagnosticsThatTargetThisSystem { get { return Implementation.DiagnosticsThatTargetThisSystem; } }

			public IEnumerable<ISoftwareDiag> SoftwareDiagnostics { get { return Implementation.SoftwareDiagnostics; } }

			public IEnumerable<ISoftwareDiag> SoftwareDiagnosticsWithoutResults { get { return Implementation.SoftwareDiagnosticsWithoutResults; } }

			public IEnumerable<ISoftwareDiagResult> CachedResults { get { return Implementation.CachedResults; } }

			public IEnumerable<ITypeProvider> GetDiagnosticsForName(string name) { return Implementation.GetDiagnosticsForName(name); }

			public event Action<RunEventType> RunStateChanged;

			public event Action<ITypeProvider> DiagAdded;

			public IEnumerable<ISoftwareDiagResult> GetResultsFromSessionCache(string xmlsession) { return Implementation.GetResultsFromSessionCache(xmlsession); }

			public ITypeProvider GetDiagnosticById(string id) { return Implementation.GetDiagnosticById(id); }
		
			private void SubscribeToEvents(ISoftwareDiagnosticManager implementation) {

				// Unlike the swapping proxies, these handlers do not compare a captured manager
				// with Implementation. They check for subscribers outside the lock, copy the event
				// and check it again inside the lock, and invoke it while holding the lock.
				implementation.RunStateChanged += wrapper => {
					if (RunStateChanged == null) { return; }
					lock (this) {
						var runStateChanged = RunStateChanged;
						if (runStateChanged == null) { return; }
						runStateChanged(wrapper);
					}
				};

				// The added diagnostic is passed on as received, without being wrapped in a proxy.
				implementation.DiagAdded += wrapper => {
					if(DiagAdded == null) { return; }
					lock(this) {
						var diagAdded = DiagAdded;
						if(diagAdded == null) { return; }
						diagAdded(wrapper);
					}
				};
			}

		#endregion // ISoftwareDiagnosticManager
	
	}
}
