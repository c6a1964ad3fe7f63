/*
 * Immutable holder exposing the UI element info passed to the constructor as Element.
 */
using PelviMex.View;

namespace PelviMex.AddOn
{
    public class ViewTrackingData : IViewTrackingData
    {
        public ViewTrackingData(IUIElementInfo element)
        {
            this.Element = element;
        }

        public IUIElementInfo Element { get; private set; }
    }
}
