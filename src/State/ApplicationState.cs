namespace PelviMex.State
{
    /// <summary>
    /// Where the SupportAssist agent stands on this machine.
    /// </summary>
    public enum ApplicationState
    {
        NotInstalled,
        NotInstalledWithInstallerAvailable,
        InstallationInProgress
    }
}
