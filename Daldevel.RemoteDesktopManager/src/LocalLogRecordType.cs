namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which events the local log records (Option.LocalLogRecord); Default is the only choice the
    /// program has.
    /// </summary>
    public enum LocalLogRecordType
    {
        Default
    }
}
