// Stand-in for the host application's system information model (meldanix.models.sysinfo): the
// devices and properties its hardware enumeration reports, read here from a device table file,
// the disabled devices among them, and the enumeration's state.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using meldanix.helpers.utilityclasses;
using meldanix.models.properties;
using meldanix.models.scriptlet;
using meldanix.models.scriptlet.customproperties;
using PelviMex.SystemInformation;
using PelviMex.SystemInformation.OperatingSystem;

namespace meldanix.models.sysinfo
{
	public enum EnumerationState { NotEnumerated, Success }

	public class EnumerationFinishedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A device of the device table: its capabilities and properties (names ignore case). It is
	/// disabled when its property Disabled is true. The host's record of its last hardware check
	/// is a device too (see LastHardwareCheckInfo).
	/// </summary>
	public sealed class Device : IProperties, IDisabledDevice, IHardwareScanInfo
	{
		internal Device(IList<string> capabilities, IDictionary<string, string> properties)
		{
			Capabilities = new ReadOnlyCollection<string>(capabilities);
			Properties = new ReadOnlyDictionary<string, string>(properties);
		}

		public ReadOnlyCollection<string> Capabilities { get; private set; }
		public ReadOnlyDictionary<string, string> Properties { get; private set; }

		public bool IsDisabled
		{
			get
			{
				string disabled;
				return Properties.TryGetValue("Disabled", out disabled) && disabled.Equals("true", StringComparison.OrdinalIgnoreCase);
			}
		}

		public override string ToString()
		{
			return "[" + string.Join(", ", Capabilities) + "] " + string.Join("; ", Properties.Select(p => p.Key + " = " + p.Value));
		}

		internal Device Select(IEnumerable<string> names)
		{
			return new Device(Capabilities, names.Where(Properties.ContainsKey).Distinct(StringComparer.OrdinalIgnoreCase)
				.ToDictionary(name => name, name => Properties[name], StringComparer.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// The device table: what the host's hardware enumeration reports, read from the file that
	/// the setting device.table names, beside the program (no file: no devices). It is read at
	/// first use and again at each enumeration (PropertyUtility.OnEnumerated). Its lines:
	/// <code>
	/// # a comment; blank lines are skipped too
	/// [SMBIOS_Struct]             starts a device, with its capabilities: [Capability, Capability...]
	/// t1_serial = 5CG1234XYZ      a property of that device: name = value
	/// </code>
	/// A query for capabilities (comma separated, or a list) matches the devices that have all of them.
	/// </summary>
	internal sealed class DeviceTable
	{
		static volatile DeviceTable current;

		DeviceTable(List<Device> devices)
		{
			Devices = devices;
		}

		public static DeviceTable Current
		{
			get { return current ?? (current = Read()); }
		}

		public List<Device> Devices { get; private set; }

		public static DeviceTable Reload()
		{
			return current = Read();
		}

		public IEnumerable<Device> Matching(IEnumerable<string> capabilities)
		{
			var wanted = capabilities.Where(c => c != null).SelectMany(c => c.Split(',')).Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
			return Devices.Where(device => wanted.All(c => device.Capabilities.Contains(c, StringComparer.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// The property's value on the first matching device that has it, null when none has.
		/// </summary>
		public string FirstValue(IEnumerable<string> capabilities, string property)
		{
			foreach (var device in Matching(capabilities))
			{
				string value;
				if (device.Properties.TryGetValue(property, out value)) return value;
			}
			return null;
		}

		static DeviceTable Read()
		{
			var path = HostFiles.BesideProgram(AppSetting.GetSetting("device.table"));
			var devices = new List<Device>();
			Dictionary<string, string> properties = null;
			var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
			for (int i = 0; i < lines.Length; i++)
			{
				var line = lines[i].Trim();
				int equals = line.IndexOf('=');
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					var capabilities = line.Substring(1, line.Length - 2).Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
					devices.Add(new Device(capabilities, properties));
				}
				else if (properties != null && equals > 0)
				{
					properties[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
				else
				{
					throw new FormatException(path + ":" + (i + 1) + ": expected [capabilities] or property = value, not: " + lines[i]);
				}
			}
			return new DeviceTable(devices);
		}
	}

	public static class PropertyUtility
	{
		static readonly List<Tuple<List<string>, List<string>, PropertyUpdateDelegate>> waiting =
			new List<Tuple<List<string>, List<string>, PropertyUpdateDelegate>>();

		/// <summary>
		/// onUpdate is called once, at the next enumeration that reports any of the properties on
		/// a device with the capability (or, with no properties named, reports such a device).
		/// </summary>
		public static void RegisterForNextPropertyUpdate(string capability, ICollection<string> properties, PropertyUpdateDelegate onUpdate)
		{
			RegisterForNextPropertyUpdate2(new List<string> { capability }, properties, onUpdate);
		}

		public static void RegisterForNextPropertyUpdate2(List<string> capabilities, ICollection<string> properties, PropertyUpdateDelegate onUpdate)
		{
			if (onUpdate != null)
			{
				lock (waiting) waiting.Add(Tuple.Create(capabilities.ToList(), (properties ?? new string[0]).ToList(), onUpdate));
			}
		}

		/// <summary>
		/// One IProperties per device that has the capabilities and every required property,
		/// holding those and the optional properties it has.
		/// </summary>
		public static List<IProperties> GetDeviceProperties(string capabilities, ICollection<string> requiredProperties, ICollection<string> optionalProperties)
		{
			var required = requiredProperties ?? new string[0];
			var wanted = required.Concat(optionalProperties ?? new string[0]).ToList();
			return DeviceTable.Current.Matching(new[] { capabilities })
				.Where(device => required.All(device.Properties.ContainsKey))
				.Select(device => (IProperties)device.Select(wanted)).ToList();
		}

		public static string GetFirstDeviceProperty2(List<string> capabilities, string property)
		{
			var value = DeviceTable.Current.FirstValue(capabilities, property);
			if (value == null)
			{
				throw new PropertyNotAvailableException(property);
			}
			return value;
		}

		/// <summary>
		/// Host side: call at each enumeration, once the hardware has been enumerated. Reads the
		/// device table again, then tells the observers waiting for properties it reports, the
		/// disabled-device observers when the disabled devices changed, and the hardware check's
		/// reload observers.
		/// </summary>
		public static void OnEnumerated()
		{
			var before = DeviceTable.Current;
			var now = DeviceTable.Reload();
			List<Tuple<List<string>, List<string>, PropertyUpdateDelegate>> due;
			lock (waiting)
			{
				due = waiting.Where(w => now.Matching(w.Item1).Any(device => w.Item2.Count == 0 || w.Item2.Any(device.Properties.ContainsKey))).ToList();
				waiting.RemoveAll(due.Contains);
			}
			due.ForEach(w => w.Item3());
			DisabledDevicesUtility.OnEnumerated(before, now);
			LastHardwareCheckInfo.OnEnumerated();
		}
	}

	public static class DisabledDevicesUtility
	{
		static readonly List<PropertyUpdateDelegate> observers = new List<PropertyUpdateDelegate>();

		/// <summary>
		/// onUpdate is called at each enumeration that finds the disabled devices changed.
		/// </summary>
		public static void RegisterForDisabledDeviceUpdates(PropertyUpdateDelegate onUpdate)
		{
			if (onUpdate != null)
			{
				lock (observers) observers.Add(onUpdate);
			}
		}

		public static List<IDisabledDevice> DisabledDevices()
		{
			return DeviceTable.Current.Devices.Where(device => device.IsDisabled).Cast<IDisabledDevice>().ToList();
		}

		internal static void OnEnumerated(DeviceTable before, DeviceTable now)
		{
			Func<DeviceTable, string> disabled = table => string.Join("\n", table.Devices.Where(device => device.IsDisabled));
			if (disabled(before) == disabled(now))
			{
				return;
			}
			PropertyUpdateDelegate[] toTell;
			lock (observers) toTell = observers.ToArray();
			Array.ForEach(toTell, observer => observer());
		}
	}
}
