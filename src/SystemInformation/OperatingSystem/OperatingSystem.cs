/*
 * Reports operating-system details. The disabled-device list and its change event come from
 * DisabledDevicesUtility, and the Windows version checks compare the major and minor numbers of
 * Environment.OSVersion. Start-menu and registry lookups are done by small helper objects created
 * along with it.
 */
using System;
using System.Collections.Generic;
using PelviMex.Loader;
using meldanix.models.sysinfo;

using SI = PelviMex.SystemInformation;

namespace PelviMex.SystemInformation.OperatingSystem
{
	sealed class OperatingSystem : IOperatingSystem
	{
		#region Construction

		internal OperatingSystem()
		{
			this.StartMenu = new StartMenu();
			this.Registry = new Registry();

			SI.PropertyUpdateDelegate realDisabledDevicesChanged = new SI.PropertyUpdateDelegate(delegate()
			{
				if ((null != DisabledDevicesChanged))
				{
					DisabledDevicesChanged();
				}
			});
			// The wrapper registered here raises DisabledDevicesChanged only when it has
			// subscribers, so updates that arrive before anyone subscribes are dropped.
			DisabledDevicesUtility.RegisterForDisabledDeviceUpdates(realDisabledDevicesChanged);
		}

		#endregion

		#region Implementation of IOperatingSystem

		public List<IDisabledDevice> DisabledDevices
		{
			get
			{
				return DisabledDevicesUtility.DisabledDevices();
			}
		}

		public event global::PelviMex.SystemInformation.PropertyUpdateDelegate DisabledDevicesChanged;

		public bool IsWindows7
		{
			get
			{
				global::System.OperatingSystem os = Environment.OSVersion;
				// Version 6.1 is Windows 7.
				return (6 == os.Version.Major) && (1 == os.Version.Minor);
			}
		}

		public bool IsWindowsVista
		{
			get
			{
				global::System.OperatingSystem os = Environment.OSVersion;
				// Version 6.0 is Vista.
				return (6 == os.Version.Major) && (0 == os.Version.Minor);
			}
		}

		public bool IsWindowsXP
		{
			get
			{
				global::System.OperatingSystem os = Environment.OSVersion;
				// Any 5.x version counts here, so both 5.1 and 5.2 report true.
				return (5 == os.Version.Major);
			}
		}

		public IStartMenu StartMenu
		{
			get; private set;
		}

		public IRegistry Registry
		{
			get; private set;
		}

		#endregion
	}

	sealed class StartMenu : IStartMenu
	{
		public bool HasAnyMatchForRegex(string regex)
		{
			// Splits on '/'. 'A/B' asks CreateRunStartMenuLink for (A, B), while 'A' or 'A/' asks
			// for ("", A). Any parts after a second slash are ignored.
			string[] allSplit = regex.Split(new []{'/'});
			if (1 == allSplit.Length || 0 == allSplit[1].Length)
			{
				var link = PelviMex.Core.Instance.ActionFactory.CreateRunStartMenuLink ("", allSplit[0]) as meldanix.helpers.externalinterfaces.StartMenuLink;
				if (null != link)
				{
					return link.HasLink;
				}
			}
			else
			{
				var link = PelviMex.Core.Instance.ActionFactory.CreateRunStartMenuLink (allSplit[0], allSplit[1]) as meldanix.helpers.externalinterfaces.StartMenuLink;
				if (null != link)
				{
					return link.HasLink;
				}
			}
			// Also reached when the factory returns something other than a StartMenuLink.
			return false;
		}
	}

	sealed class Registry : IRegistry
	{
		public string GetString(string key, string valueName)
		{
			// Registry.GetValue returns the default "" when the value name is missing, but null
			// when the key itself does not exist. A value that is not a string makes the cast
			// throw.
			return (string)Microsoft.Win32.Registry.GetValue(key, valueName, "");
		}
	}
}
