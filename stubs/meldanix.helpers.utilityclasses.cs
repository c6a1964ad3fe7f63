// Stand-in for the host application's utility classes (meldanix.helpers.utilityclasses).
// src/SystemInformation/BiosInfoCache.cs imports the namespace but uses nothing from it; here it
// holds the one utility the other stand-ins share: where the host's files are, and the text
// format of rows that the host's data files are kept in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using meldanix.models.properties;

namespace meldanix.helpers.utilityclasses
{
	/// <summary>
	/// The host's files, beside the program or in its data directory (setting data.directory,
	/// relative to the program's folder). A data file is a list of rows, one a line, its fields
	/// separated by tabs, with tab, line breaks and backslash escaped as \t, \n, \r and \\; blank
	/// lines and lines starting with # are skipped.
	/// </summary>
	internal static class HostFiles
	{
		public static string BesideProgram(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
		}

		/// <summary>
		/// The data directory, created when missing.
		/// </summary>
		public static string DataDirectory
		{
			get { return Directory.CreateDirectory(BesideProgram(AppSetting.GetSetting("data.directory"))).FullName; }
		}

		public static string InDataDirectory(string name)
		{
			return Path.Combine(DataDirectory, name);
		}

		public static List<string[]> ReadRows(string path)
		{
			if (!File.Exists(path))
			{
				return new List<string[]>();
			}
			return File.ReadAllLines(path)
				.Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
				.Select(line => line.Split('\t').Select(Unescape).ToArray())
				.ToList();
		}

		/// <summary>
		/// Replaces the file whole, through a temporary file, so a reader never sees half of it.
		/// </summary>
		public static void WriteRows(string path, IEnumerable<string[]> rows)
		{
			var temporary = path + ".new";
			File.WriteAllLines(temporary, rows.Select(row => string.Join("\t", row.Select(Escape))));
			if (File.Exists(path))
			{
				File.Replace(temporary, path, null);
			}
			else
			{
				File.Move(temporary, path);
			}
		}

		static string Escape(string field)
		{
			return (field ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string field)
		{
			var text = new StringBuilder();
			for (int i = 0; i < field.Length; i++)
			{
				if (field[i] != '\\' || i + 1 == field.Length)
				{
					text.Append(field[i]);
					continue;
				}
				char escaped = field[++i];
				text.Append(escaped == 't' ? '\t' : escaped == 'n' ? '\n' : escaped == 'r' ? '\r' : escaped);
			}
			return text.ToString();
		}
	}
}
