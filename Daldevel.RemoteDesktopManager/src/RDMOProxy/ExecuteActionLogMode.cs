namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// Where a failed call of the online service is written: the error log or the debug log.
    /// </summary>
    public enum ExecuteActionLogMode
    {
        Error,

        Debug,
    }
}
