using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        /// <summary>
        /// Writes the state of the data source's entry cache to the log (at the data level).
        /// </summary>
        public static void LogConnectionCacheInfo(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            LogManager.LogDebug($"Entry cache of {dataSource.Name}: ID [{dataSource.ConnectionCacheID}], version 0x{dataSource.ConnectionCacheVersion.ToHex(false)}", DebugLevel.Data);
        }
    }
}
