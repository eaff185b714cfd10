using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Interfaces
{
    /// <summary>
    /// Something that holds a set of permissions to edit.
    /// </summary>
    public interface IPermissionsProvider
    {
        List<ConnectionPermission> Permissions { get; set; }
    }
}
