/*
 * Reports the wrapped implementation's ExpirationDate, read from it on each access.
 */
namespace PelviMex.AddOn.Adapter {

	using System;

	internal class ProxiedIExpirable : ProxiedInterface<IExpirable>, IExpirable {

		public ProxiedIExpirable(IExpirable implementation) : base(implementation) { }

		public DateTime ExpirationDate { get { return Implementation.ExpirationDate; } }
	}
}
