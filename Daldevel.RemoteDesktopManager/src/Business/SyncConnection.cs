using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a synchronizer entry: the credentials it signs in to its source with.
    /// </summary>
    [Serializable]
    public class SyncConnection
    {
        public string Domain { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public SyncConnection Clone()
        {
            return (SyncConnection)this.MemberwiseClone();
        }
    }
}
