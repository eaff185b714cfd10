using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of the add-on that opens an entry's VPN, as the add-on wrote them.
    /// </summary>
    [Serializable]
    public class VPNAddOnConnection
    {
        /// <summary>
        /// The add-on's property bag (its own serialized settings).
        /// </summary>
        public string Properties { get; set; }

        public VPNAddOnConnection Clone()
        {
            return (VPNAddOnConnection)this.MemberwiseClone();
        }
    }
}
