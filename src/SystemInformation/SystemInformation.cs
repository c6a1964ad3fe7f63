/*
 * Gives add-ons access to system information. Devices and Hardware are created with the object,
 * while the operating-system view is built lazily under a lock on first use. GetProperty and
 * Devices.GetFirstProperty turn a missing property into an empty string unless the caller asks for
 * the exception. Update registrations pass to PropertyUtility, with plain properties registered
 * under the Custom capability.
 */
using System;
using System.Collections.Generic;
using PelviMex.Loader;
using meldanix.models.sysinfo;
using meldanix.models.scriptlet;

using SI = PelviMex.SystemInformation;
using PelviMex.SystemInformation.OperatingSystem;
using meldanix.models.scriptlet.customproperties;
using meldanix.controllers;

namespace PelviMex.SystemInformation
{
	/// <remarks>
	/// No customer-visible documentation
	/// </remarks>
	sealed class SystemInformation : ISystemInformation
	{
		#region Construction

		internal SystemInformation()
		{
			this.Devices = new Devices();
			this.Hardware = new Hardware();
		}

		#endregion

		#region Implementation of ISystemInformation

		public IDevices Devices
		{
			get; private set;
		}

		public IHardware Hardware
		{
			get; private set;
		}

		object osLock = new object();
		IOperatingSystem os;
		public IOperatingSystem OS
		{
			get
			{
				// The lock makes concurrent first reads create one OperatingSystem, and so
				// register one disabled-devices observer.
				lock (osLock)
				{
					if (null == os)
					{
						os = new global::PelviMex.SystemInformation.OperatingSystem.OperatingSystem();
					}
				}
				return os;
			}
		}

		#endregion
		
		public string GetProperty(string property, PropertyUpdateDelegate onValueRetrieved, bool throwOnNotAvailable)
		{
			try
			{
				if (property == "SerialNumber")
				{	// Special case this because WMI gets it wrong the first time
					// Returns the copy held in the data store by BiosInfoCache, whose constructor
					// runs on first use and subscribes to SMBIOS updates. onValueRetrieved is not
					// called on this path.
					return BiosInfoCache.Instance.SerialNumber();
				}
				else
				{
					// The callback is wrapped so that a null onValueRetrieved is never invoked.
					return CustomPropertyHandler.HandleCustomProperty(property, delegate () { if (null != onValueRetrieved) { onValueRetrieved(); } });
				}
			}
			catch (meldanix.models.scriptlet.PropertyNotAvailableException e)
			{
				if (throwOnNotAvailable)
				{
					throw e;
				}
			}
			// Reached only when the property is unavailable and the caller did not ask for the
			// exception.
			return "";
		}

		public void RegisterForUpdatesToProperties (ICollection<string> properties, PropertyUpdateDelegate onUpdate)
		{
			PropertyUtility.RegisterForNextPropertyUpdate ("Custom", properties, onUpdate);
		}
		
	}

	sealed class Hardware : IHardware
	{
		public IHardwareScanInfo HardwareScan (PropertyUpdateDelegate onReload)
		{
			return meldanix.models.scriptlet.customproperties.LastHardwareCheckInfo.GetLastScanObject (delegate () { if (null != onReload) { onReload(); } });
		}
	}

	/// <remarks>
	/// No customer-visible documentation
	/// </remarks>
	sealed class Devices : IDevices
	{
		#region Implementation of IDevices

		public void Accumulate(string capabilities, ICollection<string> requiredProperties, DeviceAccumulatorCallback callback, ICollection<string> optionalProperties)
		{
			if ((null != callback))
			{
				// Nothing is gathered when there is no callback. Otherwise each matching device's
				// properties are passed to the callback one at a time, in the order returned.
				List<IProperties> accumulated = PropertyUtility.GetDeviceProperties(capabilities, requiredProperties, optionalProperties);
				foreach (IProperties props in accumulated)
				{
					callback(props);
				}
			}
		}

		public string GetFirstProperty(string capability, string property, bool throwOnNotAvailable)
		{
			try
			{
				// The single capability is wrapped in a one-item list for the PropertyUtility
				// lookup.
				return PropertyUtility.GetFirstDeviceProperty2(new List<string> { capability }, property);
			}
			catch (PropertyNotAvailableException e)
			{
				if (throwOnNotAvailable)
				{
					throw e;
				}
			}
			return "";
		}

		public void RegisterForUpdatesToProperties(string capabilities, ICollection<string> properties, PropertyUpdateDelegate onUpdate)
		{
			PropertyUtility.RegisterForNextPropertyUpdate2(new List<string> { capabilities }, properties, onUpdate);
		}
		#endregion
	}
}
