// Stand-in for the host application's scriptlet stores (meldanix.models.scriptlet.controller):
// its key/value storage and the queries over its event store, both files of the data directory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using meldanix.helpers.utilityclasses;

namespace meldanix.models.scriptlet.controller
{
	/// <summary>
	/// Values by key, kept in the data directory's file storage.txt (rows: key, value), so that a
	/// value survives a restart. A missing key reads as "".
	/// </summary>
	public static class Storage
	{
		static readonly object sync = new object();
		static Dictionary<string, string> values;

		public static string GetValue(string key)
		{
			lock (sync)
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : "";
			}
		}

		public static void WriteValue(string key, string value)
		{
			lock (sync)
			{
				Values[key] = value ?? "";
				Save();
			}
		}

		/// <summary>
		/// When the message (add-on) id was first seen: recorded, in UTC, at the first call.
		/// </summary>
		public static DateTime GetMessageReceivedDate(string id)
		{
			var key = "MessageReceivedDate." + id;
			lock (sync)
			{
				string recorded;
				if (Values.TryGetValue(key, out recorded))
				{
					return DateTime.Parse(recorded, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
				var now = DateTime.UtcNow;
				WriteValue(key, now.ToString("o", CultureInfo.InvariantCulture));
				return now;
			}
		}

		internal static List<string> KeysStartingWith(string prefix)
		{
			lock (sync) return Values.Keys.Where(key => key.StartsWith(prefix, StringComparison.Ordinal)).ToList();
		}

		internal static void Remove(string key)
		{
			lock (sync)
			{
				if (Values.Remove(key)) Save();
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					foreach (var row in HostFiles.ReadRows(HostFiles.InDataDirectory("storage.txt")))
					{
						values[row[0]] = row.Length > 1 ? row[1] : "";
					}
				}
				return values;
			}
		}

		static void Save()
		{
			HostFiles.WriteRows(HostFiles.InDataDirectory("storage.txt"), values.Select(pair => new[] { pair.Key, pair.Value }));
		}
	}

	/// <summary>
	/// Queries over the host's event store, the data directory's file events.txt: one event a
	/// row, of fields kind, time (UTC, ISO 8601, e.g. 2024-05-01T10:00:00Z), then the kind's own:
	/// <list type="bullet">
	/// <item>Alert: type, data</item>
	/// <item>ScriptResult: runType, script, data</item>
	/// <item>ScriptletStatus: category, status, user, data</item>
	/// </list>
	/// A query returns, as XML, the events of its kind whose fields equal its arguments (ignoring
	/// case; an empty or null argument matches any), newest first: those of the last daysToLook
	/// days (all when daysToLook is not positive), at most maxNumber (all when not positive).
	/// For example &lt;Alerts&gt;&lt;Alert time="2024-05-01T10:00:00.0000000Z" type="Disk"&gt;data&lt;/Alert&gt;&lt;/Alerts&gt;.
	/// </summary>
	public static class EventDataStoreQuery
	{
		public static string QueryAlerts(int daysToLook, string alertType, int maxNumber)
		{
			return Query("Alerts", "Alert", daysToLook, maxNumber, new[] { "type" }, alertType);
		}

		public static string QueryScriptResults(int daysToLook, string applicationRunType, string scriptName, int maxNumber)
		{
			return Query("ScriptResults", "ScriptResult", daysToLook, maxNumber, new[] { "runType", "script" }, applicationRunType, scriptName);
		}

		public static string QueryScriptletStatusResults(int daysToLook, string category, string status, string username, int maxNumber)
		{
			return Query("ScriptletStatusResults", "ScriptletStatus", daysToLook, maxNumber, new[] { "category", "status", "user" }, category, status, username);
		}

		static string Query(string root, string kind, int daysToLook, int maxNumber, string[] fields, params string[] wanted)
		{
			var since = DateTime.UtcNow.AddDays(-daysToLook);
			Func<string[], int, string> field = (row, i) => i < row.Length ? row[i] : "";
			var events = HostFiles.ReadRows(HostFiles.InDataDirectory("events.txt"))
				.Where(row => row[0].Equals(kind, StringComparison.OrdinalIgnoreCase))
				.Select(row => new { row, time = DateTime.Parse(field(row, 1), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) })
				.Where(e => daysToLook <= 0 || e.time >= since)
				.Where(e => wanted.Select((value, i) => string.IsNullOrEmpty(value) || value.Equals(field(e.row, 2 + i), StringComparison.OrdinalIgnoreCase)).All(matches => matches))
				.OrderByDescending(e => e.time)
				.Take(maxNumber > 0 ? maxNumber : int.MaxValue);
			return new XElement(root, events.Select(e => new XElement(kind,
				new XAttribute("time", e.time.ToString("o", CultureInfo.InvariantCulture)),
				fields.Select((name, i) => new XAttribute(name, field(e.row, 2 + i))),
				string.Join("\t", e.row.Skip(2 + fields.Length))))).ToString(SaveOptions.DisableFormatting);
		}
	}
}
