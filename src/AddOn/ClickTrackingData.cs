/*
 * Immutable holder for the UI element info given to the constructor, exposed as Element.
 */
using PelviMex.View;

namespace PelviMex.AddOn
{
    public class ClickTrackingData : IClickTrackingData
    {
        public ClickTrackingData(IUIElementInfo element)
        {
            Element = element;
        }

        public IUIElementInfo Element { get; private set; }
    }
}
