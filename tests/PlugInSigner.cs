using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// Signs the test plug-ins (PlugIns/ beside the tests) with Mono's makecert, cert2spc and
	/// signcode: with a certificate it puts into the store the loader trusts, or with a foreign
	/// one. At the end it takes the certificate out and deletes what it wrote.
	/// </summary>
	public sealed class PlugInSigner : IDisposable
	{
		public static readonly string Store = (string) typeof(ICore).Assembly.GetType("PelviMex.Loader.AssemblyLoader")
			.GetField("CERT_STORE_LOCATION", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();

		private readonly string folder = Path.Combine(Path.GetTempPath(), "pelvimex-sign-" + Guid.NewGuid().ToString("N"));
		private readonly List<string> written = new List<string>();
		private readonly X509Certificate2 trusted;

		public PlugInSigner()
		{
			Directory.CreateDirectory(folder);
			foreach (var name in new[] {"trusted", "foreign"})
			{
				Run("makecert", "-r -n CN=PelviMex-" + name + " -sv " + name + ".pvk " + name + ".cer");
				Run("cert2spc", name + ".cer " + name + ".spc");
			}
			trusted = new X509Certificate2(Path.Combine(folder, "trusted.cer"));
			using (var store = new X509Store(Store, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Add(trusted);
			}
		}

		/// <summary>
		/// Writes the plug-in DLL into the file as it is "signed", "unsigned", "changed" (a byte
		/// changed after signing) or "foreign" (signed by a certificate not in the store).
		/// </summary>
		public string Write(string plugIn, string how, string file)
		{
			var key = how == "unsigned" ? "" : how == "foreign" ? "foreign" : "trusted";
			var dll = Path.Combine(folder, plugIn + key + ".dll");
			if (!File.Exists(dll))
			{
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns", plugIn + ".dll"), dll);
				if (key != "")
				{
					Run("signcode", "-spc " + key + ".spc -v " + key + ".pvk -a sha256 " + dll);
				}
			}
			var bytes = File.ReadAllBytes(dll);
			if (how == "changed")
			{
				bytes[0x4E] ^= 0x20; // the DOS stub's "This program cannot be run in DOS mode"
			}
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, bytes);
			written.Add(file);
			return file;
		}

		public void Dispose()
		{
			using (var store = new X509Store(Store, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Remove(trusted);
			}
			written.FindAll(File.Exists).ForEach(File.Delete);
			Directory.Delete(folder, true);
		}

		private void Run(string tool, string arguments)
		{
			var start = new ProcessStartInfo(tool, arguments) {WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true};
			using (var process = Process.Start(start))
			{
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, tool + " " + arguments + ": " + output);
			}
		}
	}
}
