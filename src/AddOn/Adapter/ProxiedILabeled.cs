/*
 * Exposes the Label of whichever ILabeled implementation the proxy currently wraps, read at each
 * access.
 */
namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedILabeled : ProxiedInterface<ILabeled>, ILabeled
    {
        public ProxiedILabeled(ILabeled implementation) : base(implementation)
        {
        }

        public string Label
        {
            get
            {
                return Implementation.Label;
            }
        }
    }
}
