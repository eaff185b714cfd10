using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of an HP remote graphics entry: the sender (server) it connects to.
    /// </summary>
    [Serializable]
    public class HpRGSConnection
    {
        public string Server { get; set; }

        public HpRGSConnection Clone()
        {
            return (HpRGSConnection)this.MemberwiseClone();
        }
    }
}
