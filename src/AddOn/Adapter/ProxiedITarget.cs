/*
 * Returns the Target identification of the wrapped implementation, looked up again on each read.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedITarget : ProxiedInterface<ITarget>, ITarget {

		public ProxiedITarget(ITarget implementation) : base(implementation) { }

		#region ITarget 

			public IProcessUniqueIdentification Target { get { return Implementation.Target; } }

		#endregion // ITarget 
	}
}
