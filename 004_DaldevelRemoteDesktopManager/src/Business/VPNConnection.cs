using System.ComponentModel;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The VPN section of an entry: the VPN opened before the entry and the credentials it signs
    /// in with, either its own or taken from a credential entry.
    /// </summary>
    [Serializable]
    public class VPNConnection
    {
        /// <summary>
        /// The folder the credential picker of the VPN lists, when its credential is chosen at
        /// connect time.
        /// </summary>
        public string CredentialConnectionGroup { get; set; }

        /// <summary>
        /// The item of the linked credential's outside vault the VPN uses.
        /// </summary>
        public string CredentialDynamicValue { get; set; }

        /// <summary>
        /// The private vault entry the VPN's credentials come from.
        /// </summary>
        public string PersonalConnectionID { get; set; }

        /// <summary>
        /// The ID of the entry (or the fixed ID of a special choice) the VPN's credentials are
        /// taken from.
        /// </summary>
        public string VPNCredentialConnectionID { get; set; }

        /// <summary>
        /// Whether the VPN is closed with the entry's session or left open.
        /// </summary>
        /// <summary>
        /// How the VPN is opened.
        /// </summary>
        public VPNApplication Application { get; set; }

        /// <summary>
        /// The variant of the VPN application (e.g. the add-on's ID); empty for most.
        /// </summary>
        public string ApplicationSubType { get; set; }

        public VPNCloseMode CloseMode { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// The name (or host) of the VPN the entry opens ($VPN_HOST$).
        /// </summary>
        /// <summary>
        /// Whether the VPN is opened (see VPNMode).
        /// </summary>
        [DefaultValue(VPNMode.None)]
        public VPNMode Mode { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public VPNConnection Clone()
        {
            return (VPNConnection)this.MemberwiseClone();
        }
    }
}
