/*
 * Exposes the wrapped view element's UIElement as a plain object, fetched from the implementation
 * on every read.
 */
namespace PelviMex.AddOn.Adapter {
	using PelviMex.AddOn.Adapter;

	internal class ProxiedIViewElement : ProxiedInterface<IViewElement>, IViewElement {

		#region Constructors
	
			public ProxiedIViewElement(IViewElement implementation) : base(implementation) { }

		#endregion // Constructors

		#region IViewElement
	
			public object UIElement { get { return Implementation.UIElement; } }

		#endregion // IViewElement
	}
}
