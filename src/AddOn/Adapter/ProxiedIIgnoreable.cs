/*
 * Wraps an IIgnoreable so that reads and writes of IsIgnored go to the current implementation, and
 * re-raises that implementation's IsIgnoredChanged as this proxy's own event. The handler is
 * attached in the constructor; on each update it is detached from the old implementation before
 * being attached to the new one, so only the current object's changes are forwarded.
 */
using PelviMex;

namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedIIgnoreable : ProxiedInterface<IIgnoreable>, IIgnoreable, IProxy
    {
        public ProxiedIIgnoreable(IIgnoreable implementation) : base(implementation) { SubscribeIsIgnoredChanged(implementation); }

        private void RemoveSubscribeIsIgnoredChanged(IIgnoreable implementation)
        {
            implementation.IsIgnoredChanged -= CheckIfIsIgnoredHasChanged;
        }

        private void SubscribeIsIgnoredChanged(IIgnoreable implementation)
        {
            implementation.IsIgnoredChanged += CheckIfIsIgnoredHasChanged;
        }

        /// <summary>
        /// Before raising, the sender is passed through TypeIsIdentityAdapterFactory and
        /// ProxiedAddOnAdapterFactory, so subscribers receive that result rather than the raw
        /// sender.
        /// </summary>
        private void CheckIfIsIgnoredHasChanged(ITypeProvider addOn, bool isIgnored)
        {
            if (IsIgnoredChanged == null)
            {
                return;
            }
            lock (this)
            {
                var isIgnoredChanged = IsIgnoredChanged;
                if (isIgnoredChanged == null)
                {
                    return;
                }
                isIgnoredChanged(ProxiedAddOnAdapterFactory.GetProxy(TypeIsIdentityAdapterFactory.GetAdapter(addOn)), isIgnored);
            }
        }

        public bool IsIgnored 
        {
            get
            {
                return Implementation.IsIgnored;
            }
            set
            {
                Implementation.IsIgnored = value;
            }
        }
        
        public event IsIgnoredChangedEventHandler IsIgnoredChanged;

        void IProxy.UpdateImplementation(object implementation)
        {
            var typeProvider = implementation as ITypeProvider;
            // On this path only ITypeProvider objects are accepted; anything else leaves the
            // implementation unchanged.
            if (typeProvider == null)
            {
                return;
            }
            var typedImplementation = typeProvider.ProvideType<IIgnoreable>();
            UpdateImplementation(typedImplementation);
        }

        protected void UpdateImplementation(IIgnoreable implementation)
        {
            lock (this)
            {
                // Reading Implementation first applies any pending swap, so the handler comes off
                // the object that is actually current.
                RemoveSubscribeIsIgnoredChanged(Implementation);
                base.UpdateImplementation(implementation);
                SubscribeIsIgnoredChanged(implementation);
            }
        }
    }
}
