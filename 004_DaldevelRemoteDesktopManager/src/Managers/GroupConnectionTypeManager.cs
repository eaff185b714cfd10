using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The folder entries (ConnectionType.Group): what they hold for the entries inside them.
    /// </summary>
    public static class GroupConnectionTypeManager
    {
        /// <summary>
        /// The password a folder entry keeps for the entries inside it; empty for a null entry.
        /// Folders keep it where ConnectionTypeDescriptor keeps it by default.
        /// </summary>
        public static string GetHostPassword(Connection connection)
        {
            return connection?.Password ?? string.Empty;
        }
    }
}
