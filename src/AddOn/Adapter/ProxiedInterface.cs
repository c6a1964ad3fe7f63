namespace PelviMex.AddOn.Adapter 
{
    internal abstract class ProxiedInterface<I> : IProxy
        where I : class
    {
        private I _implementation;
        private I _newImplementation = null;
        private readonly object _updateSync = new object();

        protected I Implementation
        {
            get
            {
                if (_newImplementation == null)
                {
                    return _implementation;
                }
                // Double-checked: another thread may have applied the pending object between the
                // unlocked check and taking the lock.
                lock (_updateSync)
                {
                    if (_newImplementation == null)
                    {
                        return _implementation;
                    }
                    _implementation = _newImplementation;
                    _newImplementation = null;
                }
                return _implementation;
            }
        }

        protected ProxiedInterface(I implementation)
        {
            this._implementation = implementation;
        }

        protected void UpdateImplementation(object implementation)
        {
            lock (_updateSync)
            {
                _newImplementation = implementation as I;
                if (_newImplementation != null)
                {
                    return;
                }
                var typeProvider = implementation as ITypeProvider;
                if (typeProvider != null)
                {
                    _newImplementation = typeProvider.ProvideType<I>();
                }
            }
        }

        void IProxy.UpdateImplementation(object implementation)
        {
            UpdateImplementation(implementation);
        }
    }
}
