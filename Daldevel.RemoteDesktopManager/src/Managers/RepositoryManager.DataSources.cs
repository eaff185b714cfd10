using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class RepositoryManager
    {
        /// <summary>
        /// Reads the vaults of the current data source again (none where it has no vaults); the
        /// name of the vault shown follows.
        /// </summary>
        public static void Refresh(bool force)
        {
            var security = DataSourceService.DataSource?.Security;
            Repositories = security != null && security.IsRepositorySupported ? security.GetRepositories() ?? new RepositoryEntity[0] : new RepositoryEntity[0];
            if (!string.IsNullOrEmpty(RepositoryID))
            {
                RepositoryName = System.Array.Find(Repositories, r => r.ID.ToString() == RepositoryID)?.Name ?? RepositoryName;
            }
        }
    }
}
