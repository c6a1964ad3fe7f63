/*
 * Keeps the BIOS serial number and product in the data store, so readers get the stored value
 * rather than a live device query. The singleton's constructor subscribes to SMBIOS updates. Each
 * update re-reads both values from the device properties, writes them under the BiosInfoCache
 * namespace, and then calls a snapshot of the registered observers. Until the first update
 * arrives, SerialNumber and Product return whatever the data store already holds.
 */
using System.Collections.Generic;
using meldanix.models.scriptlet.controller;
using meldanix.models.scriptlet.customproperties;
using meldanix.helpers.utilityclasses;
using meldanix.controllers.tonopah;

namespace PelviMex.SystemInformation
{
	public class BiosInfoCache
	{
		const string NAMESPACE = "BiosInfoCache";
		const string SERIAL_NUMBER_KEY = "SerialNumber";
		const string PRODUCT_KEY = "Product";
		
		static BiosInfoCache _instance;
		static readonly object locker = new object();
		
		public static BiosInfoCache Instance
		{
			get
			{
				lock (locker)
				{
					return _instance = _instance ?? new BiosInfoCache();
				}
			}
		}
		
		/// <summary>
		/// Observers added by RegisterForUpdate. Nothing removes them, and access is guarded by
		/// locking the list itself.
		/// </summary>
		readonly List<PropertyUpdateDelegate> observers = new List<PropertyUpdateDelegate>();
		
		BiosInfoCache ()
		{
			// Listens for changes to t1_serial and t1_product, the values Update re-reads.
			PelviMex.Core.Instance.SystemInformation.Devices.RegisterForUpdatesToProperties("SMBIOS_Struct"
			                                                                                , new List<string>{"t1_serial", "t1_product"}
			                                                                                , Update);
		}
		
		public void RegisterForUpdate(PropertyUpdateDelegate onUpdate, string addOn)
		{
			if (null != onUpdate)
			{
				lock(observers)
				{
					observers.Add(onUpdate);
				}
			}
		}
		
		void Update()
		{
			WriteValue(SERIAL_NUMBER_KEY, SerialNumberImp());
			WriteValue(PRODUCT_KEY, ProductImp());
			
			// Copies the observers under the lock and calls them outside it. An observer that
			// registers another therefore does not change the list being iterated, and the lock is
			// not held while observer code runs.
			List<PropertyUpdateDelegate> onUpdates = new List<PropertyUpdateDelegate>();
			lock(observers)
			{
				observers.ForEach(onUpdates.Add);
			}
			onUpdates.ForEach(delegate(PropertyUpdateDelegate f){f();});
		}
		
		static string ProductImp()
		{
			return PelviMex.Core.Instance.SystemInformation.Devices.GetFirstProperty("SMBIOS_Struct","t1_product", false);
		}
		
		static string SerialNumberImp()
		{
			return PelviMex.Core.Instance.SystemInformation.Devices.GetFirstProperty("SMBIOS_Struct","t1_serial", false);
		}
		
		static string GetValue(string key)
		{
			// Keys are namespaced: for example, SerialNumber is stored as
			// BiosInfoCache.SerialNumber.
			return PelviMex.Core.Instance.DataStore.GetValue(NAMESPACE + "." + key);
		}
		
		static void WriteValue(string key, string value)
		{
			PelviMex.Core.Instance.DataStore.WriteValue(NAMESPACE + "." + key, value);
		}
		
		public string SerialNumber()
		{
			return GetValue(SERIAL_NUMBER_KEY);
		}
		
		public string Product()
		{
			return GetValue(PRODUCT_KEY);
		}
	}
}
