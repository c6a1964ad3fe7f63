/*
 * Stands in for an ISoftwareDiag. Identity, result, progress, scanning and abort calls go to the
 * current diagnostic, and its RunStateChanged event is re-raised from the proxy's own event under
 * a lock on the proxy. A swap through IProxy replaces the base's diagnostic and hooks the new one.
 */
namespace PelviMex.AddOn.Adapter  {

	using System;

	internal class ProxiedISoftwareDiag : ProxiedInterface<ISoftwareDiag>, ISoftwareDiag, IProxy {

		public ProxiedISoftwareDiag(ISoftwareDiag implementation) : base(implementation) { 
			SubscribeToEvents(implementation);
		}

		#region INameIdLabeled 

			public string Id { get { return Implementation.Id; } }

			public string Label { get { return Implementation.Label; } }

		#endregion // INameIdLabeled 

		#region ISoftwareDiag

			public ISoftwareDiagResult Result { get { return Implementation.Result; } }

			public bool? TargetsThisSystem { get { return Implementation.TargetsThisSystem; } }

			public void Scan(string sessionId) { Implementation.Scan(sessionId); }

			public void Abort() { Implementation.Abort(); }

			public int Progress { get { return Implementation.Progress; } }

			public event Action<RunEventType> RunStateChanged;

			public string Name { get { return Implementation.Name; } }

			public ISoftwareDiagResult GetResultFromSessionState(string xml) { return Implementation.GetResultFromSessionState(xml); }

			private void SubscribeToEvents(ISoftwareDiag implementation) {
				implementation.RunStateChanged += wrapper => {
					// The lambda keeps no reference on the proxy, so it cannot be unsubscribed;
					// the identity check against Implementation is what stops it.
					if (RunStateChanged == null || implementation != Implementation) { return; }
					lock (this) {
						var runStateChanged = RunStateChanged;
						if (runStateChanged == null) { return; }
						runStateChanged(wrapper);
					}
				};
			}

			/// <summary>
			/// The old implementation keeps its handler, but that passes nothing on once it is no
			/// longer the implementation.
			/// </summary>
			protected void UpdateImplementation(ISoftwareDiag implementation) {
				lock(this) {
					base.UpdateImplementation(implementation);
					SubscribeToEvents(implementation);
				}
			}

			void IProxy.UpdateImplementation(object implementation) {
				// The argument must be an ITypeProvider; otherwise as gives null and the
				// ProvideType call throws.
				UpdateImplementation((implementation as ITypeProvider).ProvideType<ISoftwareDiag>());
			}

		#endregion ISoftwareDiag
	}
}
