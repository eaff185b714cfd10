namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A macro, script or tool run on an entry.
    /// </summary>
    public class LogMacroScriptToolExecutionInfo : LogConnectionInfo
    {
        public LogMacroScriptToolExecutionInfo()
        {
        }

        public LogMacroScriptToolExecutionInfo(Connection connection)
            : base(connection)
        {
        }
    }
}
