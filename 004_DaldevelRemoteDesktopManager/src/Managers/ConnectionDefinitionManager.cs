using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Fixed identities of the entry definitions kept by databases.
    /// </summary>
    public static class ConnectionDefinitionManager
    {
        /// <summary>
        /// The vault that entries belong to when they name none (a database column holding no
        /// vault reads as this one).
        /// </summary>
        public static readonly Guid DefaultRepositoryID = Guid.Empty;
    }
}
