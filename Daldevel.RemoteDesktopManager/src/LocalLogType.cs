namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Kind of a line of the local log (ILocalLogService.InsertLog).
    /// </summary>
    public enum LocalLogType
    {
        Information,
        Warning,
        Error
    }
}
