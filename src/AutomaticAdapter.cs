/*
 * Declares a concrete generic adapter whose only member hands the adapted object to its base
 * constructor.
 */
namespace PelviMex
{
    internal class AutomaticAdapter<D> : AutomaticAdapterBase<D>
    {
        public AutomaticAdapter(object adapted) : base(adapted)
        {
        }
        
    }
}
