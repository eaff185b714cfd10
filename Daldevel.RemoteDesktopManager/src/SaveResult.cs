namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The outcome of a save on a data source or a server.
    /// </summary>
    public enum SaveResult
    {
        Unknown = 0,

        OK = 1,

        Ok = OK,

        Success = OK,

        NotImplemented = 2,

        AccessDenied = 3,
    }
}
