/*
 * Holds an entry's security role override; DefaultValue lets XML serialization skip it when it is
 * Default.
 */
using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The security section of an entry.
    /// </summary>
    [Serializable]
    public class ConnectionSecurity
    {
        [DefaultValue(SecurityRoleOverride.Default)]
        public SecurityRoleOverride RoleOverride { get; set; }

        public ConnectionSecurity Clone()
        {
            // A memberwise copy; with a single enum member it is a full copy.
            return (ConnectionSecurity)this.MemberwiseClone();
        }
    }
}
