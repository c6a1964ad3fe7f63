using System;
using PelviMex.AddOn;
using meldanix.controllers;
using meldanix.controllers.tonopah;
using meldanix.models.scriptlet.controller;

namespace PelviMex 
{
    sealed class AddOnInformations : IAddOnInformations 
    {
        /// <summary>
        /// Always builds a new AddOnInformation, so the requested type must be one it implements,
        /// or the cast throws InvalidCastException.
        /// </summary>
        public I FindById<I>(IProcessUniqueIdentification puid) where I : IAddOnInformation
        {
            return (I)(object)new AddOnInformation (puid);
        }

        private class AddOnInformation : IViewableAddOnInformation
        {
            private readonly IProcessUniqueIdentification puid;
            private readonly IIgnoreable ignorableInstance;

            public AddOnInformation (IProcessUniqueIdentification puid) 
            {
                this.puid = puid;
                // If the provider exposes IIgnoreable, it owns the ignored state; otherwise the
                // shared dismiss flag keyed by puid.Id is used.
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
                    return DismissFlag.Get(puid.Id, null);
                }
            }

            public event AddOnInformationIsIgnoredChanged IsIgnoredChanged
            {
                add 
                {
                    if (null != ignorableInstance) 
                    {
                        // Handlers are wrapped in new anonymous delegates, so they cannot be
                        // removed later; remove is left empty.
                        ignorableInstance.IsIgnoredChanged += delegate (ITypeProvider typeProvider, bool wasIgnored) { value (); };
                    } 
                    else 
                    {
                        // Passing a callback both reads the flag and registers the handler; the
                        // read value is discarded here.
                        DismissFlag.Get(puid.Id, delegate () { value (); });
                    }
                }

                remove 
                {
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

        public event AddOnInformationIsIgnoredChanged IsAnyDismissedChanged
        {
            add
            {
                // Registers the handler through the same call that IsAnyDismissed uses with a null
                // callback.
                DismissFlag.AreAnyDismissed(delegate() { value (); });
            }

            remove
            {
            }
        }

        public void RegisterCountryChangedObserver(Action action)
        {
            TonopahSettings.Get.RegisterCountryChangedObserver(delegate() { action(); });
        }

        public bool IsAnyDismissed
        {
            get
            {
                // A null callback only queries the flag and registers nothing.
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
