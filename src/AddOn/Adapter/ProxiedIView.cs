/*
 * Wraps an IView and remembers every header and body container it has been added to, so that when
 * the implementation is replaced, the new one is attached to the same containers. Container
 * registration is guarded by a lock on the instance. The actual Add calls and OnViewableChanged go
 * straight to the current implementation.
 */
using System;
using System.Collections.Generic;

namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedIView : ProxiedInterface<IView>, IView, IProxy
    {
        /// <summary>
        /// Each container appears once, in first-added order; the replay in UpdateImplementation
        /// walks these lists.
        /// </summary>
        private readonly List<IViewContainer> headerContainers = new List<IViewContainer>();
        private readonly List<IViewContainer> bodyContainers = new List<IViewContainer>();

        public ProxiedIView(IView implementation) : base(implementation) { }

        protected void UpdateImplementation(IView implementation)
        {
            lock (this)
            {
                // After the base call, reading Implementation applies the pending swap, so the
                // replay below targets the new object: all headers first, then all bodies.
                base.UpdateImplementation(implementation);
                foreach (var container in headerContainers)
                {
                    Implementation.AddHeaderToContainer(container);
                }
                foreach (var container in bodyContainers)
                {
                    Implementation.AddBodyToContainer(container);
                }
            }
        }

        void IProxy.UpdateImplementation(object implementation)
        {
            var typeProvider = implementation as ITypeProvider;
            if (typeProvider == null)
            {
                return;
            }
            var typedImplementation = typeProvider.ProvideType<IView>();
            UpdateImplementation(typedImplementation);
        }

        public bool OmitFromLayout
        {
            get
            {
                return Implementation.OmitFromLayout;
            }
        }
        
        public void AddHeaderToContainer(IViewContainer viewContainer)
        {
            lock (this)
            {
                // A repeated add is still forwarded below but recorded only once, so a later swap
                // replays it a single time.
                if (!headerContainers.Contains(viewContainer))
                {
                    headerContainers.Add(viewContainer);
                }
            }
            Implementation.AddHeaderToContainer(viewContainer);
        }

        public void AddBodyToContainer(IViewContainer viewContainer)
        {
            lock (this)
            {
                if (!bodyContainers.Contains(viewContainer))
                {
                    bodyContainers.Add(viewContainer);
                }
            }
            Implementation.AddBodyToContainer(viewContainer);
        }

        public void OnViewableChanged(IViewContainer viewContainer, bool isViewable)
        {
            Implementation.OnViewableChanged(viewContainer, isViewable);
        }
    }
}
