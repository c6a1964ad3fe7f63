/*
 * Reports the Timeout value of the wrapped implementation, read again on each access and passed
 * through unchanged.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedITimeout : ProxiedInterface<ITimeout>, ITimeout {

		#region Constructor

			public ProxiedITimeout(ITimeout implementation) : base(implementation) { }

		#endregion // Constructor

		#region ITimeout

			public int Timeout { get { return Implementation.Timeout; } }

		#endregion // ITimeout

	}
}
