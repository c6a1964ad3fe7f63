using System;
using System.IO;

/// <summary>
/// The agent installer that the tests serve: writes the arguments it was started with into
/// installer-ran.txt beside itself.
/// </summary>
static class Installer
{
	static void Main(string[] args)
	{
		var marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installer-ran.txt");
		File.WriteAllText(marker + ".new", string.Join(" ", args));
		File.Move(marker + ".new", marker);
	}
}
