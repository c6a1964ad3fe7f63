/*
 * Reports the MessageType of the wrapped implementation, read from it on every access.
 */
namespace PelviMex.AddOn.Adapter {

	using System;

	internal class ProxiedITypedMessage : ProxiedInterface<ITypedMessage>, ITypedMessage {

		public ProxiedITypedMessage(ITypedMessage implementation) : base(implementation) { }

		public Type MessageType { get { return Implementation.MessageType; } }
	}
}
