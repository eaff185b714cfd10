using System;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that opens and closes a kind of VPN this program does not know itself. Its
    /// settings are the property bag it wrote in the entry (VPNConnection.AddOn.Properties).
    /// </summary>
    public interface IVPNAddOn
    {
        /// <summary>
        /// Identifies the add-on; an entry names the add-on that opens its VPN by this ID
        /// (VPNConnection.ApplicationSubType).
        /// </summary>
        Guid AddOnID { get; }

        /// <summary>
        /// Closes the VPN named vpnName (as Open reported it); false when it could not.
        /// </summary>
        bool Close(string vpnName, string properties);

        /// <summary>
        /// Opens the VPN described by the entry's properties; null when it did not start.
        /// </summary>
        VPNAddOnResult Open(string properties);
    }
}
