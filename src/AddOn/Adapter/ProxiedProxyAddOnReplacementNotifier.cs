/*
 * Holds no implementation, since the base gets null, and only relays replacement: each IProxy swap
 * ignores its argument and calls every subscriber once.
 */
namespace PelviMex.AddOn.Adapter {

	using System.Collections.Generic;

	internal class ProxiedProxyAddOnReplacementNotifier : ProxiedInterface<IProxyAddOnReplacementNotifier>, IProxyAddOnReplacementNotifier, IProxy {

		private readonly List<ExecuteOperationDelegate> subscribers = new List<ExecuteOperationDelegate>();
	
		public ProxiedProxyAddOnReplacementNotifier() : base(null) {}

		public void SubscribeToReplacementNotification(ExecuteOperationDelegate subscriber) {
			lock (subscribers) {
				if (subscribers.Contains(subscriber) == false) { subscribers.Add(subscriber); }
			}
		}

		public void UnsubscribeToReplacementNotification(ExecuteOperationDelegate subscriber) {
			lock (subscribers) {
				if (subscribers.Contains(subscriber)) { subscribers.Remove(subscriber); }
			}
		}

		void IProxy.UpdateImplementation(object implementation) {
			lock(subscribers) {
				// Subscribers run from a snapshot while the list's lock is held, so a subscriber
				// may subscribe or unsubscribe during the loop without breaking it.
				foreach (ExecuteOperationDelegate subscriber in subscribers.ToArray()) {
					subscriber();
				}
			}
		}
	}
}
