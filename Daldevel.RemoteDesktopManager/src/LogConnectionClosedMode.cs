namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a logged session came to be closed; every mode but the automatic one records who
    /// closed it.
    /// </summary>
    public enum LogConnectionClosedMode
    {
        AutoDetected = 0,

        AutomaticClosed = AutoDetected,

        Manual = 1,
    }
}
