// Stand-in for the host application's external interfaces (meldanix.helpers.externalinterfaces):
// a link of the start menu, which the host's action factory hands out as the action that runs it.
using System.Diagnostics;
using System.IO;
using meldanix.helpers.utilityclasses;
using meldanix.models.properties;
using PelviMex.Actions;

namespace meldanix.helpers.externalinterfaces
{
	/// <summary>
	/// The link name in the start-menu folder folder (the start menu is the folder that the
	/// setting startmenu.folder names, beside the program). The link file is name itself or
	/// name.lnk.
	/// </summary>
	public class StartMenuLink : IAction
	{
		readonly string path;

		public StartMenuLink(string folder, string name)
		{
			path = Path.Combine(HostFiles.BesideProgram(AppSetting.GetSetting("startmenu.folder")), folder ?? "", name);
			HeaderString = name;
		}

		public bool HasLink
		{
			get { return LinkFile != null; }
		}

		public string HeaderString { get; private set; }

		public bool CanExecute()
		{
			return HasLink;
		}

		/// <summary>
		/// Opens the link file the way the desktop opens it.
		/// </summary>
		public void Execute()
		{
			var file = LinkFile;
			if (file == null)
			{
				throw new FileNotFoundException("There is no start-menu link " + path, path);
			}
			Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
		}

		string LinkFile
		{
			get { return File.Exists(path) ? path : File.Exists(path + ".lnk") ? path + ".lnk" : null; }
		}
	}
}
