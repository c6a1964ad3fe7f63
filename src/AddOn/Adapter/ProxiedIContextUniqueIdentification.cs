/*
 * Adds the context Name to the process identification proxy, reading it from the current
 * implementation when that object is an IContextUniqueIdentification.
 */
namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedIContextUniqueIdentification : ProxiedIProcessUniqueIdentification, IContextUniqueIdentification
    {
        public ProxiedIContextUniqueIdentification(IContextUniqueIdentification implementation) : base(implementation)
        {
        }

        public string Name
        {
            get {
                var impl = Implementation as IContextUniqueIdentification;
                if (impl != null)
                {
                    return impl.Name;
                }
                // Null when the current implementation is not one.
                return null;
            }
        }
    }
}
