/*
 * Forwards dismiss requests to whichever IDismissable is current at call time; the obsolete
 * parameterless Dismiss behaves exactly like Dismiss(true).
 */
using System;

namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedIDismissable : ProxiedInterface<IDismissable>, IDismissable
    {
        public ProxiedIDismissable(IDismissable implementation) : base(implementation) { }

        public void Dismiss(bool shouldDismiss)
        {
            Implementation.Dismiss(shouldDismiss);
        }

        [Obsolete("Use the Dismiss(bool) method with true to dismiss or false to un-dismiss")]
        public void Dismiss()
        {
            Implementation.Dismiss(true);
        }
    }
}
