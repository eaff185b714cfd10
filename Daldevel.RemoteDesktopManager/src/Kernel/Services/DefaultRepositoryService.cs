/*
 * Exposes RepositoryManager's global vault ID through IRepositoryService, asking the manager again
 * on every read.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The vaults of RepositoryManager.
    /// </summary>
    public class DefaultRepositoryService : IRepositoryService
    {
        public Guid GlobalRepositoryID => RepositoryManager.GlobalRepositoryID;
    }
}
