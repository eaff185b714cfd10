using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The user's own settings over a shared entry (XML).
    /// </summary>
    public class ConnectionOverrideInfoEntity
    {
        public Guid ConnectionID { get; set; }

        public string Data { get; set; }
    }
}
