using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The vaults as the business classes reach them.
    /// </summary>
    public interface IRepositoryService : IService
    {
        /// <summary>
        /// The vault of the entries shared by all vaults.
        /// </summary>
        Guid GlobalRepositoryID { get; }
    }
}
