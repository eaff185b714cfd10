using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The parts of a role that a save writes.
    /// </summary>
    [Flags]
    public enum SaveRoleElement
    {
        None = 0,

        Role = 1,

        Repository = 2,

        All = Role | Repository,
    }
}
