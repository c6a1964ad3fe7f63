/*
 * Tests the services the core gives add-ons: configuration, the data store and its event queries,
 * add-on information and ignored states, country, internet access levels, device tables and
 * property observers, start-menu and registry lookups, and the UI thread. The files live beside
 * the tests, in Data/ and devices.txt. Tests that change shared host state, such as dismiss flags,
 * country, upload level, access, the device table or the registry, restore it in finally blocks,
 * because the core outlives each test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using meldanix.controllers;
using meldanix.controllers.tonopah;
using meldanix.models.properties;
using meldanix.models.scriptlet;
using meldanix.models.sysinfo;
using PelviMex.AddOn;
using PelviMex.Internet;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// The services add-ons get through ICore, on the host stand-in of the shared start: its
	/// settings, its data directory and the device table beside the program (src/devices.txt).
	/// Where a test plays the host (a new enumeration, the user's choices), it uses the
	/// stand-in's host-side calls.
	/// </summary>
	[Collection("host")]
	public class ServiceTests
	{
		/// <summary>
		/// The program's folder, which holds devices.txt and the Data directory the data store
		/// writes to.
		/// </summary>
		static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
		readonly ICore core;

		public ServiceTests(HostFixture fixture)
		{
			core = fixture.Core;
		}

		static IProcessUniqueIdentification Id(string id)
		{
			return new StringToIProcessUniqueIdentification(id);
		}

		[Fact]
		public void ConfigurationReadsAppSettingsAndTheOverrideSection()
		{
			// A missing setting, or a missing section, gives "" and not null.
			Assert.Equal("devices.txt", core.Configuration.GetSetting("device.table"));
			Assert.Equal("", core.Configuration.GetSetting("no.such.setting"));
			Assert.Equal("meldanix", core.Configuration.Customer);
			Assert.Equal("default", core.Configuration.Variant);
			Assert.Equal("false", core.Configuration.GetAlternateSetting("pcdroverrides", "app.tracking.debugthreads"));
			Assert.Equal("", core.Configuration.GetAlternateSetting("nosuchsection", "Customer"));
		}

		[Fact]
		public void DataStoreKeepsValuesInTheDataDirectoryAndOneRandomNumberPerName()
		{
			core.DataStore.WriteValue("ServiceTests.value", "a b");

			Assert.Equal("a b", core.DataStore.GetValue("ServiceTests.value"));
			Assert.Contains("ServiceTests.value\ta b", File.ReadAllText(Path.Combine(Here, "Data", "storage.txt")));
			Assert.Equal("", core.DataStore.GetValue("ServiceTests.none"));
			var number = core.DataStore.GetOrCreateRandomNumberForName("ServiceTests.a");
			Assert.InRange(number, 0, 0.9999999);
			Assert.Equal(number, core.DataStore.GetOrCreateRandomNumberForName("ServiceTests.a"));
			Assert.NotEqual(number, core.DataStore.GetOrCreateRandomNumberForName("ServiceTests.b"));
		}

		[Fact]
		public void EventQueriesGiveTheirKindsMatchingRowsWithinTheDaysAtMostTheNumber()
		{
			var now = DateTime.UtcNow;
			// The "o" format writes a round-trip UTC timestamp, the form the store reads back.
			Func<double, string> hoursAgo = hours => now.AddHours(-hours).ToString("o", CultureInfo.InvariantCulture);
			var events = Path.Combine(Here, "Data", "events.txt");
			// Each line is tab-separated: the kind, the time, then the kind's fields. The last
			// field is the value that data() collects.
			File.WriteAllLines(events, new[]
			{
				"Alert\t" + hoursAgo(30) + "\tDisk\td1",
				"Alert\t" + hoursAgo(2) + "\tDisk\td2",
				"Alert\t" + hoursAgo(1) + "\tMemory\tm1",
				"Alert\t" + hoursAgo(240) + "\tDisk\told",
				"ScriptResult\t" + hoursAgo(1) + "\tStartup\tScan\ts1",
				"ScriptResult\t" + hoursAgo(1) + "\tManual\tScan\ts2",
				"ScriptletStatus\t" + hoursAgo(1) + "\tBattery\tDone\tbob\tb1",
				"ScriptletStatus\t" + hoursAgo(1) + "\tBattery\tDone\talice\tb2",
			});
			Func<string, string> data = xml => string.Join(",", XElement.Parse(xml).Elements().Select(e => e.Value));
			try
			{
				// Disk alerts within 7 days, newest first, give d2,d1. The match on "disk" ignores
				// case, old is 10 days back, and m1 is another type. With a count of 1 only d2 is
				// left. Days 0, a null type and count 0 apply no limit, so all four come back
				// newest first.
				Assert.Equal("d2,d1", data(core.DataStore.QueryAlerts(7, "disk", 5)));
				Assert.Equal("d2", data(core.DataStore.QueryAlerts(7, "Disk", 1)));
				Assert.Equal("m1,d2,d1,old", data(core.DataStore.QueryAlerts(0, null, 0)));
				// Script results are matched by trigger and name, so the Manual s2 is left out.
				// Scriptlet statuses are matched by user as well, which gives only alice's b2.
				Assert.Equal("s1", data(core.DataStore.QueryScriptResults(7, "Startup", "Scan", 5)));
				Assert.Equal("b2", data(core.DataStore.QueryActionItemStatusResults(7, "Battery", "Done", "alice", 5)));
			}
			finally
			{
				// Removing the file keeps other tests from seeing these events.
				File.Delete(events);
			}
		}

		/// <summary>
		/// Nothing implements this interface, so FindById asked for it throws InvalidCastException.
		/// </summary>
		interface IOtherAddOnInformation : IAddOnInformation
		{
		}

		/// <summary>
		/// An add-on that implements IIgnoreable decides its own ignored state. The host's dismiss
		/// flag is set, yet IsIgnored stays false until the add-on changes, which raises
		/// IsIgnoredChanged once; after the handler is removed, no more events are counted.
		/// </summary>
		[Fact]
		public void AnIIgnoreableAddOnHasItsOwnIgnoredState()
		{
			var id = Id("ServiceAddOn.ServiceIgnoreableAddOn");
			var addOn = (IIgnoreable) StartTests.LoadedAddOn(core, id.Id);
			addOn.IsIgnored = false;
			DismissFlag.Set(id.Id, true);
			try
			{
				var info = core.AddOnInformations.FindById<IViewableAddOnInformation>(id);
				int changed = 0;
				AddOnInformationIsIgnoredChanged handler = () => changed++;
				info.IsIgnoredChanged += handler;
				Assert.False(info.IsIgnored);

				addOn.IsIgnored = true;

				Assert.True(info.IsIgnored);
				Assert.Equal(1, changed);
				info.IsIgnoredChanged -= handler;
				addOn.IsIgnored = false;
				Assert.Equal(1, changed);
				Assert.Throws<InvalidCastException>(() => core.AddOnInformations.FindById<IOtherAddOnInformation>(id));
			}
			finally
			{
				DismissFlag.Set(id.Id, false);
			}
		}

		[Fact]
		public void AnActionItemsProxyTellsOfItsIgnoredAndDeletedStatesAndItIsNoNonAlertAddOn()
		{
			const string id = "ServiceAddOn.ServiceActionItemAddOn";
			var addOn = (IActionItem) StartTests.LoadedAddOn(core, id);
			var item = core.AddOnLoader.GetLoadedAddOnById(Id(id)).ProvideType<IActionItem>();
			int changed = 0, deleted = 0;
			item.IsIgnoredChanged += (sender, ignored) => changed++;
			item.IsDeletedChanged += () => deleted++;

			// Each flip on the add-on raises the matching event on its proxy exactly once. The
			// test also expects the ignoreable add-on, and not the action-item one, among those
			// seen as NonAlertAddOn.
			addOn.IsIgnored = !addOn.IsIgnored;
			addOn.IsDeleted = !addOn.IsDeleted;

			Assert.Equal(1, changed);
			Assert.Equal(1, deleted);
			var seen = LoaderTests.Seen(core, "NonAlertAddOn _ServiceAddOn_ServiceIgnoreableAddOn");
			Assert.Contains("NonAlertAddOn _ServiceAddOn_ServiceIgnoreableAddOn", seen);
			Assert.DoesNotContain("NonAlertAddOn _ServiceAddOn_ServiceActionItemAddOn", seen);
		}

		[Fact]
		public void AWarrantyAddOnsProxyTellsOfItsChanges()
		{
			const string id = "ServiceAddOn.ServiceWarrantyAddOn";
			StartTests.LoadedAddOn(core, id);
			var warranty = core.AddOnLoader.GetLoadedAddOnById(Id(id)).ProvideType<IWarrantyInfo>();
			int changed = 0, updated = 0;
			// One Update call runs its callback once and tells the OnChanged observer once.
			warranty.OnChanged(() => changed++);

			warranty.Update(() => updated++);

			Assert.Equal(1, changed);
			Assert.Equal(1, updated);
		}

		[Fact]
		public void OtherAddOnsIgnoredStateIsTheHostsDismissFlag()
		{
			// For an add-on without its own state, IsIgnored is the host's dismiss flag. Setting
			// the flag and then resetting all flags gives 2 item events and 2 any-dismissed
			// events. After the handlers are removed, the counts stay at 2. The last Set and Reset
			// leave the flag cleared. FirstLoadedTime is the same on a second lookup.
			var id = Id("ServiceAddOn.ServicePlainAddOn");
			StartTests.LoadedAddOn(core, id.Id);
			var infos = core.AddOnInformations;
			infos.ResetIsDismissedOnAll();
			var info = infos.FindById<IViewableAddOnInformation>(id);
			int changed = 0, anyChanged = 0;
			AddOnInformationIsIgnoredChanged handler = () => changed++, anyHandler = () => anyChanged++;
			info.IsIgnoredChanged += handler;
			infos.IsAnyDismissedChanged += anyHandler;
			Assert.False(info.IsIgnored || infos.IsAnyDismissed);

			DismissFlag.Set(id.Id, true);
			Assert.True(info.IsIgnored && infos.IsAnyDismissed);
			infos.ResetIsDismissedOnAll();

			Assert.False(info.IsIgnored || infos.IsAnyDismissed);
			Assert.Equal(2, changed);
			Assert.Equal(2, anyChanged);
			info.IsIgnoredChanged -= handler;
			infos.IsAnyDismissedChanged -= anyHandler;
			DismissFlag.Set(id.Id, true);
			infos.ResetIsDismissedOnAll();
			Assert.Equal(2, changed);
			Assert.Equal(2, anyChanged);
			var first = info.FirstLoadedTime;
			Assert.True(first <= DateTime.UtcNow);
			Assert.Equal(first, infos.FindById<IViewableAddOnInformation>(id).FirstLoadedTime);
		}

		[Fact]
		public void TheCountryIsTheHostsAndItsChangesAreTold()
		{
			int told = 0;
			core.AddOnInformations.RegisterCountryChangedObserver(() => told++);
			// The localized string is the .NET RegionInfo display name of the host's country code,
			// and each change tells every registered observer once.
			Assert.Equal(new RegionInfo("US").DisplayName, core.AddOnInformations.LocalizedCountryString);
			try
			{
				TonopahSettings.Get.SetCountry("DE");

				Assert.Equal(new RegionInfo("DE").DisplayName, core.AddOnInformations.LocalizedCountryString);
				Assert.Equal(1, told);
			}
			finally
			{
				TonopahSettings.Get.SetCountry("US");
			}
		}

		/// <summary>
		/// Safe maps to ScriptletEvents and SearchData maps to HashInformation. The finally block
		/// restores Unlimited, the level the other tests expect.
		/// </summary>
		[Theory]
		[InlineData(InternetAccess.UploadLevel.None, InternetAccessUploadLevel.None)]
		[InlineData(InternetAccess.UploadLevel.Safe, InternetAccessUploadLevel.ScriptletEvents)]
		[InlineData(InternetAccess.UploadLevel.SearchData, InternetAccessUploadLevel.HashInformation)]
		[InlineData(InternetAccess.UploadLevel.Unlimited, InternetAccessUploadLevel.Unlimited)]
		public void UploadLevelsAreTheHostsMapped(InternetAccess.UploadLevel chosen, InternetAccessUploadLevel allowed)
		{
			InternetAccess.SetUploadLevel(chosen);
			try
			{
				Assert.Equal(allowed, core.Internet.Access.UploadLevelAllowed);
			}
			finally
			{
				InternetAccess.SetUploadLevel(InternetAccess.UploadLevel.Unlimited);
			}
		}

		[Fact]
		public void InternetAccessFollowsTheHostsChoice()
		{
			var access = core.Internet.Access;
			int changed = 0;
			access.DownloadLevelChanged += () => changed++;
			Assert.Equal(InternetAccessDownloadLevel.Internet, access.DownloadLevelAllowed);
			Assert.True(access.IsConnected);
			Assert.Equal(InternetAccessUploadLevel.Unlimited, access.UploadLevelAllowed);
			try
			{
				// Turning access off gives Offline and not connected, with one
				// DownloadLevelChanged event.
				InternetAccess.SetAllowed(false);

				Assert.Equal(InternetAccessDownloadLevel.Offline, access.DownloadLevelAllowed);
				Assert.False(access.IsConnected);
				Assert.Equal(1, changed);
			}
			finally
			{
				InternetAccess.SetAllowed(true);
			}
		}

		[Fact]
		public void DevicesAreTheDeviceTables()
		{
			var devices = core.SystemInformation.Devices;
			var found = new List<Device>();
			// The first call finds one device that has t1_serial, and it carries the optional
			// t1_product but not the absent "none". The second requires "none" and finds nothing,
			// and the all-null call must not throw; Single() checks that only one device was
			// reported.
			devices.Accumulate("SMBIOS_Struct", new[] {"t1_serial"}, p => found.Add((Device) p), new[] {"t1_product", "none"});
			devices.Accumulate("SMBIOS_Struct", new[] {"none"}, p => found.Add((Device) p), null);
			devices.Accumulate("SMBIOS_Struct", null, null, null);

			Assert.Equal("t1_serial=SN12345 t1_product=Model 7", string.Join(" ", found.Single().Properties.Select(p => p.Key + "=" + p.Value)));
			// An absent property gives "" when the last argument is false, and an absent class
			// with true throws PropertyNotAvailableException.
			Assert.Equal("Desktop", devices.GetFirstProperty("Chassis", "ChassisType", true));
			Assert.Equal("", devices.GetFirstProperty("Chassis", "none", false));
			Assert.Throws<PropertyNotAvailableException>(() => devices.GetFirstProperty("none", "ChassisType", true));
			Assert.Equal("Passed", ((Device) core.SystemInformation.Hardware.HardwareScan(null)).Properties["Result"]);
			Assert.Equal("Wireless 1", ((Device) core.SystemInformation.OS.DisabledDevices.Single()).Properties["Name"]);
		}

		[Fact]
		public void ObserversAreToldOnceAtTheNextEnumeration()
		{
			var system = core.SystemInformation;
			var told = new List<string>();
			// An observer is told when any property in its list is found, so the one waiting only
			// for "none" is never told. Two enumerations still give each callback a single call,
			// so observers are told once. Before the enumeration, SerialNumber comes from the
			// cached value in the data store. Afterwards it comes from the table, and Product is
			// written back to the cache.
			system.Devices.RegisterForUpdatesToProperties("SMBIOS_Struct", new[] {"none", "t1_serial"}, () => told.Add("serial"));
			system.Devices.RegisterForUpdatesToProperties("SMBIOS_Struct", new[] {"none"}, () => told.Add("none"));
			system.RegisterForUpdatesToProperties(new[] {"ImageName"}, () => told.Add("custom"));
			system.Hardware.HardwareScan(() => told.Add("scan"));
			system.Hardware.HardwareScan(null);
			core.DataStore.WriteValue("BiosInfoCache.SerialNumber", "saved");
			Assert.Equal("saved", system.GetProperty("SerialNumber", null, true));

			PropertyUtility.OnEnumerated();
			PropertyUtility.OnEnumerated();

			Assert.Equal("serial custom scan", string.Join(" ", told));
			Assert.Equal("SN12345", system.GetProperty("SerialNumber", null, true));
			Assert.Equal("Model 7", core.DataStore.GetValue("BiosInfoCache.Product"));
		}

		[Fact]
		public void AnEnumerationOfChangedHardwareTellsDisabledDevicesAndLateProperties()
		{
			var system = core.SystemInformation;
			var table = Path.Combine(Here, "devices.txt");
			var original = File.ReadAllText(table);
			int disabledChanged = 0, retrieved = 0;
			system.OS.DisabledDevicesChanged += () => disabledChanged++;
			// Asking for a missing property with false gives "" and registers the callback, which
			// runs once when a later enumeration finds it. Adding a disabled [Storage] device
			// raises the count to 2, with one change event. Restoring the table and enumerating
			// again in finally raises a second event.
			Assert.Equal("", system.GetProperty("Late", () => retrieved++, false));
			Assert.Throws<PropertyNotAvailableException>(() => system.GetProperty("Late", null, true));
			try
			{
				File.WriteAllText(table, original + "\n[Custom]\nLate = here\n[Storage]\nDisabled = true\n");
				PropertyUtility.OnEnumerated();

				Assert.Equal(2, system.OS.DisabledDevices.Count);
				Assert.Equal(1, disabledChanged);
				Assert.Equal(1, retrieved);
				Assert.Equal("here", system.GetProperty("Late", null, true));
			}
			finally
			{
				File.WriteAllText(table, original);
				PropertyUtility.OnEnumerated();
			}
			Assert.Equal(2, disabledChanged);
		}

		[Fact]
		public void CustomPropertiesComeFromTheTableThenTheSettingsAndNameTheCachePath()
		{
			// ImageName comes from the table and BuildID from the settings. The cache path is
			// CommonApplicationData/PCDr/<BuildID>/cache, and it already exists.
			Assert.Equal("sample", core.SystemInformation.GetProperty("ImageName", null, true));
			Assert.Equal("dev", core.SystemInformation.GetProperty("BuildID", null, true));
			var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PCDr", "dev", "cache");
			Assert.Equal(cache, meldanix.Core.Utilities.ProgramDataAccessHelper.CachePath);
			Assert.True(Directory.Exists(cache));
		}

		[Fact]
		public void StartMenuLinksAndRegistryStrings()
		{
			var os = core.SystemInformation.OS;

			var startMenu = Path.Combine(Here, AppSetting.GetSetting("startmenu.folder"));
			Directory.CreateDirectory(Path.Combine(startMenu, "Tools"));
			File.WriteAllText(Path.Combine(startMenu, "Tools", "Scan.lnk"), "");
			File.WriteAllText(Path.Combine(startMenu, "Help.lnk"), "");
			const string key = @"HKEY_CURRENT_USER\Software\PelviMexServiceTests";
			Microsoft.Win32.Registry.SetValue(key, "Name", "value");
			Microsoft.Win32.Registry.SetValue(key, "Number", 1);
			try
			{
				// The four patterns fix the matching rules for paths under the configured folder:
				// Tools/Scan and Help/ match, while Tools/Help and a bare Scan do not.
				Assert.True(os.StartMenu.HasAnyMatchForRegex("Tools/Scan"));
				Assert.True(os.StartMenu.HasAnyMatchForRegex("Help/"));
				Assert.False(os.StartMenu.HasAnyMatchForRegex("Tools/Help"));
				Assert.False(os.StartMenu.HasAnyMatchForRegex("Scan"));

				// A missing value gives "", and a numeric value throws InvalidCastException
				// instead of being converted.
				Assert.Equal("value", os.Registry.GetString(key, "Name"));
				Assert.Equal("", os.Registry.GetString(key, "none"));
				Assert.Throws<InvalidCastException>(() => os.Registry.GetString(key, "Number"));
			}
			finally
			{
				Directory.Delete(startMenu, true);
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\PelviMexServiceTests");
			}
		}

		[Fact]
		public void UITasksRunOnTheHostsUIThread()
		{
			var ui = core.UISynchronization;
			bool onUIThread = false, queuedRanBeforeItsQueuerEnded = true;
			var queuedRan = new ManualResetEvent(false);
			Assert.True(ui.IsCurrentThreadNotTheUIThread);

			// The inner Invoke runs on the UI thread. A task queued from the UI thread does not
			// run within 100 ms while its queuer is still running, but it does run once the queuer
			// returns. An exception thrown in an invoked delegate reaches the caller with its own
			// type and message.
			ui.Invoke(() =>
			{
				ui.Invoke(() => onUIThread = !ui.IsCurrentThreadNotTheUIThread);
				ui.QueueTask(() => queuedRan.Set());
				queuedRanBeforeItsQueuerEnded = queuedRan.WaitOne(100);
			});

			Assert.True(onUIThread);
			Assert.False(queuedRanBeforeItsQueuerEnded);
			Assert.True(queuedRan.WaitOne(5000));
			Assert.Equal("boom", Assert.Throws<InvalidOperationException>(() => ui.Invoke(() => { throw new InvalidOperationException("boom"); })).Message);
			Assert.Equal("PelviMex.View.UIFrameworkPresentation", core.UIFramework.GetType().FullName);
		}
	}
}
