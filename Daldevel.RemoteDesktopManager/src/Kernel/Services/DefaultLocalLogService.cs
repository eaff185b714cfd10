using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Writes to the log file of LogManager, which the View log window shows.
    /// </summary>
    public class DefaultLocalLogService : ILocalLogService
    {
        public void InsertLog(LocalLogType logType, string logMessage)
        {
            LogManager.Write(logType.ToString(), logMessage);
        }
    }
}
