using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One right of the data source's permissions and the roles that hold it (names separated
    /// by semicolons; empty for everyone).
    /// </summary>
    [Serializable]
    public class ConnectionPermission
    {
        public SecurityRoleRight Right { get; set; }

        public string Roles { get; set; }
    }
}
