/*
 * Stands in for an IMessageManager so the manager behind it can be swapped while callers keep the
 * proxy. Calls and properties go to the current implementation. Its added, visible-added, removed
 * and count-changed events are re-raised from the proxy's own events under a lock on the proxy. A
 * swap runs through IProxy, sets the base to the new manager and subscribes it the same way.
 * Summary and XML requests cast the implementation to the matching interface.
 */
namespace PelviMex.AddOn.Adapter {

	using System;
	using System.Collections.Generic;
	using System.Xml.Linq;
	using PelviMex;
	using PelviMex.AddOn.Adapter;

	/// <summary>
	/// Wrapper around <see cref="IMessageManager"/> implementation
	/// </summary>
	internal class ProxiedIMessageManager : ProxiedInterface<IMessageManager>, IMessageManager, IMessageSummaryProvider, IXmlProvider, IProxy {

		public ProxiedIMessageManager(IMessageManager implementation) : base(implementation) {
			SubscribeToEvents(implementation);
		}

		/// <summary>
		/// The new implementation gets fresh handlers; the old one's message handlers stay but pass
		/// nothing on once it is no longer the implementation, and its count handler is removed.
		/// </summary>
		private void UpdateImplementation(IMessageManager implementation) {
			lock (this) {
				// The count handler is a named method and can be removed; it must come off before
				// the base switches, while Implementation still names the old manager.
				Implementation.NewMessageCountChanged -= CheckIfNewMessageCountChanged;
				base.UpdateImplementation(implementation);
				SubscribeToEvents(implementation);
			}
		}

		private void SubscribeToEvents(IMessageManager implementation) {
			// These lambdas are not kept anywhere, so they cannot be unsubscribed. Comparing the
			// captured manager with Implementation is what silences them after a swap.
			implementation.MessagesAdded += wrapper => {
				if (MessagesAdded == null || implementation != Implementation) { return; }
				lock (this) {
					var messagesAdded = MessagesAdded;
					if (messagesAdded == null) { return; }
					messagesAdded(wrapper);
				}
			};
			implementation.VisibleMessagesAdded += wrapper => {
				if (VisibleMessagesAdded == null || implementation != Implementation) { return; }
				lock (this) {
					var visibleMessagesAdded = VisibleMessagesAdded;
					if (visibleMessagesAdded == null) { return; }
					visibleMessagesAdded(wrapper);
				}
			};
			implementation.MessagesRemoved += wrapper => {
				if (MessagesRemoved == null || implementation != Implementation) { return; }
				lock (this) {
					var messagesRemoved = MessagesRemoved;
					if (messagesRemoved == null) { return; }
					messagesRemoved(wrapper);
				}
			};
			implementation.NewMessageCountChanged += CheckIfNewMessageCountChanged;
		}

		private void CheckIfNewMessageCountChanged() {
			if (NewMessageCountChanged == null) { return; }
			lock (this) {
				var newMessageCountChanged = NewMessageCountChanged;
				if (newMessageCountChanged == null) { return; }
				newMessageCountChanged();
			}
		}

		void IProxy.UpdateImplementation(object implementation) {
			// The argument must be an ITypeProvider: with as, any other object gives null, and the
			// ProvideType call then throws before anything changes.
			UpdateImplementation((implementation as ITypeProvider).ProvideType<IMessageManager>());
		}

		public event Action<IEnumerable<IMessageWrapper>> VisibleMessagesAdded;

		public event Action<IEnumerable<IMessageWrapper>> MessagesRemoved;

		public int NewMessageCount { get { return Implementation.NewMessageCount; } }

		public void ShowNotificationThenExit() { Implementation.ShowNotificationThenExit(); }

		public void ShowNotification(string addonId) { Implementation.ShowNotification(addonId); }

		public void ReEvaluateAllMessageStatuses() { Implementation.ReEvaluateAllMessageStatuses(); }

		public void UpdateMessageStatusById(string addonId) { Implementation.UpdateMessageStatusById(addonId); }

		public event ExecuteOperationDelegate NewMessageCountChanged;

		public void BeginLoadingMessages() { Implementation.BeginLoadingMessages(); }

		public List<IMessageWrapper> AllMessages { get { return Implementation.AllMessages; } }

		public List<IMessageWrapper> VisibleMessages { get { return Implementation.VisibleMessages; } }

		public event Action<IEnumerable<IMessageWrapper>> MessagesAdded;

		public IEnumerable<IActionItemSummary> GetExternallyExposedActionItems() {
			// The explicit cast throws InvalidCastException when the current implementation does
			// not also implement IMessageSummaryProvider; ToXml does the same with IXmlProvider.
			return ((IMessageSummaryProvider)Implementation).GetExternallyExposedActionItems();
		}

		public XElement ToXml(string elementName) {
			return ((IXmlProvider)Implementation).ToXml(elementName);
		}

	}
}
