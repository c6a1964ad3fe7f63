/*
 * Wraps an IViewPage implementation and passes reads of its UIElement straight through to it.
 */
using PelviMex.AddOn;

namespace PelviMex.AddOn.Adapter
{
	class ProxiedIViewPage : ProxiedInterface<IViewPage>, IViewPage, ITypeIsIdentity
	{
		public ProxiedIViewPage (IViewPage implementation) : base (implementation) {}
		
		public object UIElement
		{
			get
			{
				return Implementation.UIElement;
			}	
		}
	}
}
