using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PelviMex.Tests
{
	/// <summary>
	/// Runs the program as a user does, in a process of its own (for what one process's single core
	/// can't show, such as other settings): a copy of the program's folder in a temporary folder,
	/// with the given settings and add-on DLLs, started with mono; its input ends on End().
	/// </summary>
	public sealed class ProgramRun : IDisposable
	{
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();

		public string Folder { get; private set; }

		/// <param name="settings">appSettings keys, or "pcdroverrides:Key" for the override section.</param>
		/// <param name="addOns">file names of test add-on DLLs (from the tests' AddOns folder) to put in AddOns/.</param>
		/// <param name="prepare">writes further files into the program's folder before the start.</param>
		/// <param name="folderPrefix">the start of the program's folder's name.</param>
		public ProgramRun(IDictionary<string, string> settings, IEnumerable<string> addOns, Action<string> prepare = null, string folderPrefix = "pelvimex-run-")
		{
			var here = AppDomain.CurrentDomain.BaseDirectory;
			Folder = Path.Combine(Path.GetTempPath(), folderPrefix + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Folder, "AddOns"));
			Directory.CreateDirectory(Path.Combine(Folder, "SoftwareTweaks"));
			foreach (var file in new[] {"PelviMex.exe", "PelviMex.exe.config", "Mono.Security.dll"})
			{
				File.Copy(Path.Combine(here, file), Path.Combine(Folder, file));
			}
			foreach (var addOn in addOns)
			{
				File.Copy(Path.Combine(here, "AddOns", addOn), Path.Combine(Folder, "AddOns", addOn));
			}
			WriteSettings(Path.Combine(Folder, "PelviMex.exe.config"), settings);
			if (prepare != null)
			{
				prepare(Folder);
			}

			var start = new ProcessStartInfo("mono", "PelviMex.exe")
			{
				WorkingDirectory = Folder,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			process = new Process {StartInfo = start};
			process.OutputDataReceived += (s, e) => Append(e.Data);
			process.ErrorDataReceived += (s, e) => Append(e.Data);
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		public string Output
		{
			get { lock (output) return output.ToString(); }
		}

		/// <summary>
		/// Waits until a line containing the text has been printed.
		/// </summary>
		public bool WaitFor(string text, int seconds = 30)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < until)
			{
				if (Output.Contains(text))
				{
					return true;
				}
				Thread.Sleep(50);
			}
			return false;
		}

		/// <summary>
		/// Ends the program's input and waits for it to exit; gives all it printed.
		/// </summary>
		public string End()
		{
			if (!process.HasExited)
			{
				process.StandardInput.Close();
				if (!process.WaitForExit(30000))
				{
					process.Kill();
				}
			}
			process.WaitForExit();
			return Output;
		}

		public void Dispose()
		{
			End();
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}

		private void Append(string line)
		{
			if (line == null)
			{
				return;
			}
			lock (output)
			{
				output.AppendLine(line);
			}
		}

		private static void WriteSettings(string configFile, IDictionary<string, string> settings)
		{
			var config = XDocument.Load(configFile);
			foreach (var setting in settings)
			{
				var section = setting.Key.StartsWith("pcdroverrides:") ? "pcdroverrides" : "appSettings";
				var key = setting.Key.Substring(setting.Key.IndexOf(':') + 1);
				var entries = config.Root.Element(section);
				var entry = entries.Elements("add").FirstOrDefault(e => (string) e.Attribute("key") == key);
				if (entry == null)
				{
					entries.Add(entry = new XElement("add", new XAttribute("key", key)));
				}
				entry.SetAttributeValue("value", setting.Value);
			}
			config.Save(configFile);
		}
	}
}
