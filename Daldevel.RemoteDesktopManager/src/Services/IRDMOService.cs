/*
 * Declares a service with a login state, an IRDMOClient proxy and a factory for new clients, and
 * backup operations. It saves a backup for a data source, lists that source's history by name and
 * restores Connection objects by history id.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOService : IService
    {
        /// <summary>
        /// This is the only settable member of the interface.
        /// </summary>
        bool DisableGoOfflineFromLucidLogin { get; set; }

        bool IsLogged
        {
            get;
        }

        IRDMOClient WebProxy
        {
            get;
        }

        IRDMOClient CreateCloudClient();

        RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup);

        RDMOBackupHistory[] GetBackupHistory(string dataSourceName);

        void Login(bool forcePromptLucid, bool isFirstLogin);

        Connection[] Restore(string dataSourceName, int historyId);
    }
}
