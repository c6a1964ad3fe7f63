/*
 * Exposes the DeleteAction of the wrapped IDeletable, read from the current implementation on
 * every access rather than cached.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex.Actions;

	internal class ProxiedIDeletable : ProxiedInterface<IDeletable>, IDeletable {

		#region Constructors

			public ProxiedIDeletable(IDeletable implementation) : base(implementation) { }

		#endregion Constructors

		#region IDeletable

			public IAction DeleteAction { get { return Implementation.DeleteAction; } }

		#endregion IDeletable

	}
}
