/*
 * Returns the Priority of the currently wrapped IPriority on every read, with no caching or
 * conversion.
 */
namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedIPriority : ProxiedInterface<IPriority>, IPriority
    {
        public ProxiedIPriority(IPriority implementation) : base(implementation)
        {
        }

        public double Priority
        {
            get {
                return Implementation.Priority;
            }
        }
    }
}
