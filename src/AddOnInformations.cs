/*
 * Answers add-on status queries by id. FindById builds a new information object on each call, and
 * that object reads its ignored state from the add-on's own IIgnoreable when its provider supplies
 * one, and otherwise from DismissFlag keyed by the id. The change events at both levels keep a
 * local handler list under a lock and hook one forwarder into the underlying source on the first
 * subscription. Country settings and the global dismissed state pass straight through to
 * TonopahSettings and DismissFlag.
 */
using System;
using PelviMex.AddOn;
using meldanix.controllers;
using meldanix.controllers.tonopah;
using meldanix.models.scriptlet.controller;

namespace PelviMex 
{
    sealed class AddOnInformations : IAddOnInformations 
    {
        public I FindById<I>(IProcessUniqueIdentification puid) where I : IAddOnInformation
        {
            // The cast through object lets the concrete class be returned for any requested I. A
            // request for an interface that AddOnInformation does not implement fails here with an
            // invalid cast.
            return (I)(object)new AddOnInformation (puid);
        }

        private class AddOnInformation : IViewableAddOnInformation
        {
            private readonly IProcessUniqueIdentification puid;
            private readonly IIgnoreable ignorableInstance;

            public AddOnInformation (IProcessUniqueIdentification puid) 
            {
                this.puid = puid;
                // The provider is looked up once per object. The IIgnoreable it provides, or its
                // absence, decides which source IsIgnored and IsIgnoredChanged use for the
                // object's whole life.
                ITypeProvider provider = Core.Instance.Providers.FindById (puid);
                ignorableInstance = provider.ProvideType<IIgnoreable>();
            }

            public bool IsIgnored 
            {
                get 
                {
                    if (ignorableInstance != null) 
                    {
                        return ignorableInstance.IsIgnored;
                    }
                    // Reads the flag by id, passing null where the event's add accessor passes its
                    // forwarder.
                    return DismissFlag.Get(puid.Id, null);
                }
            }

            /// <summary>
            /// Handlers subscribed to IsIgnoredChanged, and whether the forwarder has been hooked
            /// into the underlying source. Both are guarded by lock (this).
            /// </summary>
            private AddOnInformationIsIgnoredChanged isIgnoredChanged;
            private bool isIgnoredChangedHooked;

            public event AddOnInformationIsIgnoredChanged IsIgnoredChanged
            {
                add 
                {
                    // The first add hooks one forwarder, which calls the handlers subscribed at
                    // each change, so a removed handler is neither called nor kept.
                    lock (this)
                    {
                        isIgnoredChanged += value;
                        if (isIgnoredChangedHooked) { return; }
                        isIgnoredChangedHooked = true;
                    }
                    // The hooking runs outside the lock. The flag was already set inside it, so a
                    // concurrent second add returns early instead of hooking again.
                    if (null != ignorableInstance) 
                    {
                        ignorableInstance.IsIgnoredChanged += delegate (ITypeProvider typeProvider, bool wasIgnored) { isIgnoredChanged?.Invoke (); };
                    } 
                    else 
                    {
                        DismissFlag.Get(puid.Id, delegate () { isIgnoredChanged?.Invoke (); });
                    }
                }

                remove 
                {
                    lock (this)
                    {
                        // Removing only edits the local list. The forwarder stays hooked and the
                        // flag stays set, so a later add does not hook a second forwarder.
                        isIgnoredChanged -= value;
                    }
                }
            }

            public DateTime FirstLoadedTime
            {
                get
                {
                    return Storage.GetMessageReceivedDate(puid.Id);
                }
            }
        }

        private AddOnInformationIsIgnoredChanged isAnyDismissedChanged;
        private bool isAnyDismissedChangedHooked;

        public event AddOnInformationIsIgnoredChanged IsAnyDismissedChanged
        {
            add
            {
                lock (this)
                {
                    isAnyDismissedChanged += value;
                    if (isAnyDismissedChangedHooked) { return; }
                    isAnyDismissedChangedHooked = true;
                }
                // The first add registers one forwarder, through the same call that IsAnyDismissed
                // uses with a null callback; it calls the handlers subscribed at each change, so a
                // removed handler is neither called nor kept.
                DismissFlag.AreAnyDismissed(delegate() { isAnyDismissedChanged?.Invoke (); });
            }

            remove
            {
                lock (this)
                {
                    isAnyDismissedChanged -= value;
                }
            }
        }

        public void RegisterCountryChangedObserver(Action action)
        {
            // Wraps the Action in an anonymous method so that it converts to whatever observer
            // delegate type RegisterCountryChangedObserver takes.
            TonopahSettings.Get.RegisterCountryChangedObserver(delegate() { action(); });
        }

        public bool IsAnyDismissed
        {
            get
            {
                return DismissFlag.AreAnyDismissed(null);
            }
        }

        public string LocalizedCountryString
        {
            get
            {
                return TonopahSettings.Get.LocalizedCountryString;
            }
        }

        public void ResetIsDismissedOnAll()
        {
            DismissFlag.ResetAllDismissedFlags();
        }
    }
}
