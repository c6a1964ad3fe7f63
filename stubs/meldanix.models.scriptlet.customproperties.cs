// Stand-in for the host application's custom properties (meldanix.models.scriptlet.customproperties):
// properties the host derives beyond its device enumeration (such as BuildID), its record of the
// last hardware check, and the random numbers it keeps by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using meldanix.models.properties;
using meldanix.models.scriptlet.controller;
using meldanix.models.sysinfo;
using PelviMex.SystemInformation;

namespace meldanix.models.scriptlet.customproperties
{
	public static class CustomPropertyHandler
	{
		public const string Capability = "Custom";

		/// <summary>
		/// The custom property's value: from the device table's [Custom] device, else from the
		/// setting custom.&lt;property&gt;. When neither has it, onValueRetrieved waits for the
		/// next enumeration that reports the property, and PropertyNotAvailableException is thrown.
		/// </summary>
		public static string HandleCustomProperty(string property, Action onValueRetrieved)
		{
			var value = DeviceTable.Current.FirstValue(new[] { Capability }, property);
			if (value == null)
			{
				var setting = AppSetting.GetSetting("custom." + property);
				value = setting.Length > 0 ? setting : null;
			}
			if (value != null)
			{
				return value;
			}
			if (onValueRetrieved != null)
			{
				PropertyUtility.RegisterForNextPropertyUpdate(Capability, new[] { property }, onValueRetrieved.Invoke);
			}
			throw new PropertyNotAvailableException(property);
		}
	}

	/// <summary>
	/// The host's record of its last hardware check: the last [HardwareScan] device of the device
	/// table (with properties such as Time and Result), null when there is none.
	/// </summary>
	public static class LastHardwareCheckInfo
	{
		public const string Capability = "HardwareScan";
		static readonly List<Action> reloadObservers = new List<Action>();

		/// <summary>
		/// onReload is called once, at the next enumeration, when the record has been read again.
		/// </summary>
		public static IHardwareScanInfo GetLastScanObject(Action onReload)
		{
			if (onReload != null)
			{
				lock (reloadObservers) reloadObservers.Add(onReload);
			}
			return DeviceTable.Current.Matching(new[] { Capability }).LastOrDefault();
		}

		internal static void OnEnumerated()
		{
			Action[] toTell;
			lock (reloadObservers)
			{
				toTell = reloadObservers.ToArray();
				reloadObservers.Clear();
			}
			Array.ForEach(toTell, observer => observer());
		}
	}

	/// <summary>
	/// One random number in [0, 1) per name, drawn at the first request and kept in Storage.
	/// </summary>
	public static class NamedRandomNumbers
	{
		static readonly Random random = new Random();

		public static double GetNamedRandomNumber(string name)
		{
			var key = "NamedRandomNumber." + name;
			lock (random)
			{
				var stored = Storage.GetValue(key);
				if (stored.Length > 0)
				{
					return double.Parse(stored, CultureInfo.InvariantCulture);
				}
				var number = random.NextDouble();
				Storage.WriteValue(key, number.ToString("R", CultureInfo.InvariantCulture));
				return number;
			}
		}
	}
}
