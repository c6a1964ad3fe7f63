/*
 * Runs the agent installer's flow through the core's action manager. The constructor wires a
 * CallBackHandler whose events update IsDownloading and State.
 * BeginBackgroundDownloadAndInstallFlow executes a DownloadInstallerAction that is given this
 * manager. When the download completes, OnDownloadComplete marks the installer available and
 * executes an InstallSadieAction. The installer's URL and path are worked out again on each read.
 */
using System.Diagnostics;
using System.IO;
using PelviMex.Actions;

namespace PelviMex.State
{
    /// <summary>
    /// Downloads the agent's installer in the background and, once it is there,
    /// installs the agent.
    /// </summary>
    public class SupportAssistAgentManager : IApplicationManager
    {
        private const string InstallerUrlSettingKey = "agent.installer.url";
        private const string InstallerFileName = "AgentInstaller.exe";
        private const string SilentInstallArgument = "/S";

        public SupportAssistAgentManager()
        {
            DownloadCallBackHandler = new CallBackHandler();
            DownloadCallBackHandler.downloadComplete += OnDownloadComplete;
            // A failed download only clears IsDownloading; State keeps its earlier value.
            DownloadCallBackHandler.downloadError += () => IsDownloading = false;
        }

        public ApplicationState State { get; set; }

        public bool IsDownloading { get; set; }

        public System.Guid DownloadGuid { get; set; }

        public CallBackHandler DownloadCallBackHandler { get; private set; }

        public string UrlToDownloadInstaller
        {
            // The setting is read on every get, so a change in configuration takes effect on the
            // next read.
            get { return Core.Instance.Configuration.GetSetting(InstallerUrlSettingKey); }
        }

        public string InstallerPath
        {
            // Path.Combine joins the data directory and the file name with the platform's
            // separator, so a data directory D gives D followed by AgentInstaller.exe.
            get { return Path.Combine(Core.Instance.Application.DataDirectory, InstallerFileName); }
        }

        /// <summary>
        /// Starts the installer's download; when it completes the installer becomes available and
        /// a silent install is started.
        /// </summary>
        public void BeginBackgroundDownloadAndInstallFlow()
        {
            // This only hands the action to the action manager; the rest of the flow continues in
            // OnDownloadComplete.
            Core.Instance.ActionManager.Execute(new DownloadInstallerAction(this));
        }

        public IAction CreateLaunchApplicationInstallerAction(bool silentInstall)
        {
            // When silentInstall is true the argument is "/S"; when it is false the installer
            // starts with no arguments.
            return new LaunchInstallerAction(InstallerPath, silentInstall ? SilentInstallArgument : "");
        }

        private void OnDownloadComplete()
        {
            // IsDownloading and State are updated before the install action runs, so the install
            // action already sees the installer as available.
            IsDownloading = false;
            State = ApplicationState.NotInstalledWithInstallerAvailable;
            Core.Instance.ActionManager.Execute(new InstallSadieAction(true));
        }

        /// <summary>
        /// Starts the downloaded installer as a process of its own.
        /// </summary>
        private class LaunchInstallerAction : IAction
        {
            private readonly string _installerPath;
            private readonly string _arguments;

            public LaunchInstallerAction(string installerPath, string arguments)
            {
                _installerPath = installerPath;
                _arguments = arguments;
            }

            public void Execute()
            {
                // With UseShellExecute false, the file is started directly as an executable rather
                // than through the shell.
                Process.Start(new ProcessStartInfo(_installerPath, _arguments) { UseShellExecute = false });
            }

            public string HeaderString { get; private set; }

            public bool CanExecute()
            {
                // Always true, so an action manager that checks CanExecute always runs this
                // action.
                return true;
            }
        }
    }
}
