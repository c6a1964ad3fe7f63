namespace PelviMex.State
{
    /// <summary>
    /// Where the agent stands on this machine.
    /// </summary>
    public enum ApplicationState
    {
        NotInstalled,
        NotInstalledWithInstallerAvailable,
        InstallationInProgress
    }
}
