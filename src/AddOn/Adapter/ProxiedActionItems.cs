/*
 * Three thin wrappers expose an action item, a device-type action item and an action item factory
 * through ProxiedInterface. Each member reads the current Implementation and forwards the call or
 * value unchanged. Because ProxiedInterface can swap the wrapped object after an update, what
 * these members return always follows whichever implementation is current when the call is made.
 */
using System.Collections.Generic;
using PelviMex.SystemInformation;

namespace PelviMex.AddOn.Adapter 
{
    internal class ProxiedIDeviceActionItem : ProxiedInterface<IDeviceActionItem>, IDeviceActionItem
    {
        public ProxiedIDeviceActionItem(IDeviceActionItem implementation) : base(implementation) { }

        public IDevice Device {
            get
            {
                return Implementation.Device;
            }
        }
    }
    internal class ProxiedIDeviceTypeActionItem : ProxiedInterface<IDeviceTypeActionItem>, IDeviceTypeActionItem
    {
        public ProxiedIDeviceTypeActionItem(IDeviceTypeActionItem implementation) : base(implementation) { }

        public string DeviceType {
            get {
                return Implementation.DeviceType;
            }
        }
    }
    internal class ProxiedIActionItemFactory : ProxiedInterface<IActionItemFactory>, IActionItemFactory
    {
        public ProxiedIActionItemFactory(IActionItemFactory implementation) : base(implementation) { }

        public string DeviceType
        {
            get
            {
                return Implementation.DeviceType;
            }
        }

        /// <summary>
        /// Returns the implementation's sequence as is, without wrapping any of its items in
        /// proxies.
        /// </summary>
        public IEnumerable<ITypeProvider> GetActionItemsForAllDevices()
        {
            return Implementation.GetActionItemsForAllDevices();
        }

        public ITypeProvider GetActionItemForSpecificDevice(IDevice device)
        {
            return Implementation.GetActionItemForSpecificDevice(device);
        }
    }
}
