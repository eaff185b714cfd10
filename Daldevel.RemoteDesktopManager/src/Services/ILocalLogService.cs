/*
 * Declares one method that takes a LocalLogType and a message string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ILocalLogService : IService
    {
        void InsertLog(LocalLogType logType, string logMessage);
    }
}
