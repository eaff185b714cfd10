namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The tool a session tool entry runs.
    /// </summary>
    public enum SessionToolConnectionType
    {
        SSHKeygen
    }
}
