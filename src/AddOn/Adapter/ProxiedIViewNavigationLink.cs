/*
 * Wraps a navigation link. Identity, image, action, styles, enabled state and tooltip are read
 * from the implementation held by the base, while placement and margin live on the proxy itself.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex.Actions;
	using PelviMex.View;
	using System.Collections.Generic;

	internal class ProxiedIViewNavigationLink : ProxiedInterface<IViewNavigationLink>, IViewNavigationLink {
			
		public ProxiedIViewNavigationLink(IViewNavigationLink implementation) : base(implementation) { }

		#region INameIdLabeled

			public string Id { get { return Implementation.Id; } }

			public string Name { get { return Implementation.Name; } }
	
			public string Label { get { return Implementation.Label; } }

		#endregion // INameIdLabeled

		#region INameIdLabeledImage
			
			public string ImagePath { get { return Implementation.ImagePath; } }

		#endregion // INameIdLabeledImage

		#region IActiveButton

			public IAction Action { get { return Implementation.Action; } }

		#endregion // IActiveButton

		#region IViewNavigationLink

			public ICollection<IViewNavigationLinkStyleType> SuggestedStyles { get { return Implementation.SuggestedStyles; } }

			public bool IsEnabled { get { return Implementation.IsEnabled; } }

		#endregion // IViewNavigationLink

		#region IUIElement

			public string ToolTip { get { return Implementation.ToolTip; } }

			/// <summary>
			/// Kept on the proxy and not forwarded: a value set here never reaches the
			/// implementation, and the field starts at the enum's default.
			/// </summary>
			HorizontalPlacement horizontalPlacement;
			public HorizontalPlacement HorizontalPlacement { get { return horizontalPlacement; } set { horizontalPlacement = value; } }

			/// <summary>
			/// Also held only by the proxy; it is null until set.
			/// </summary>
			public IMargin Margin { get; set; }

		#endregion // IUIElement
	}
}
