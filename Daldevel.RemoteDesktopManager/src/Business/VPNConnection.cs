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

        /// <summary>
        /// The settings of the add-on that opens the VPN (Application AddOn).
        /// </summary>
        public VPNAddOnConnection AddOn { get; set; } = new VPNAddOnConnection();

        /// <summary>
        /// How the system's VPN client is driven (Application AppleVPN).
        /// </summary>
        public AppleVPNMethod AppleVPNMethod { get; set; }

        /// <summary>
        /// The name of the system's VPN service to connect (Application AppleVPN).
        /// </summary>
        public string AppleVPNName { get; set; }

        /// <summary>
        /// Milliseconds to wait for the system's VPN prompt before typing the credentials.
        /// </summary>
        public int AutofillDelay { get; set; } = 1000;

        /// <summary>
        /// The arguments the custom VPN command is run with to close the VPN.
        /// </summary>
        public string CloseArguments { get; set; }

        /// <summary>
        /// The description of the item chosen in the linked credential's outside vault.
        /// </summary>
        public string CredentialDynamicDescription { get; set; }

        /// <summary>
        /// The command run to open and to close a custom VPN ($VARIABLES$ allowed).
        /// </summary>
        public string ExecutableFileName { get; set; }

        /// <summary>
        /// The entry opened first as the tunnel of this one (Application ExistingSession,
        /// ExistingSSHSession, ExistingProxyTunnelSession).
        /// </summary>
        public string ExistingSessionID { get; set; }

        /// <summary>
        /// Seconds to wait for the existing session to be ready; -2 once the entry was routed
        /// through the session's secure gateway.
        /// </summary>
        public int ExistingSessionWaitTime { get; set; }

        /// <summary>
        /// Whether the existing session may be opened again though it is opened already.
        /// </summary>
        public bool ForceAllowMultipleConnections { get; set; }

        /// <summary>
        /// Whether the entry reaches its host as localhost on the tunnel's dynamic port.
        /// </summary>
        public bool ForceLocalhostWithDynamicPort { get; set; }

        /// <summary>
        /// Whether a VPN command that ends with an error code still counts as successful.
        /// </summary>
        public bool IgnoreErrorCode { get; set; }

        /// <summary>
        /// The arguments the custom VPN command is run with to open the VPN.
        /// </summary>
        public string OpenArguments { get; set; }

        /// <summary>
        /// Whether the existing session is opened under this entry rather than its own parent.
        /// </summary>
        public bool OverrideParent { get; set; }

        /// <summary>
        /// Whether the existing session takes Visibility instead of its own.
        /// </summary>
        public bool OverrideVisibility { get; set; }

        /// <summary>
        /// The private vault search of the VPN's credentials.
        /// </summary>
        public string PrivateVaultSearchString { get; set; }

        /// <summary>
        /// The shared secret of the system's VPN service.
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// The hidden proxy tunnel opened to reach the entry through the existing session.
        /// </summary>
        public string SecureGatewayOpenedConnectionID { get; set; }

        /// <summary>
        /// Whether the credentials are typed into the system's VPN prompt.
        /// </summary>
        public bool SendCredentialsThroughKeystrokes { get; set; }

        /// <summary>
        /// Whether the output of a VPN command that fails is shown.
        /// </summary>
        public bool ShowConsoleError { get; set; }

        /// <summary>
        /// Whether the tunnel listens on a port it picks itself, which the entry then uses.
        /// </summary>
        public bool UseDynamicPort { get; set; }

        /// <summary>
        /// Whether the entry goes through the existing session's port forward as its gateway.
        /// </summary>
        public bool UseOverSecureGateway { get; set; }

        /// <summary>
        /// The visibility the existing session takes when OverrideVisibility is set.
        /// </summary>
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;

        /// <summary>
        /// The entry whose VPN is opened instead (Application VPNLink).
        /// </summary>
        public string VPNLinkMacID { get; set; } = string.Empty;

        /// <summary>
        /// Seconds to wait after the custom VPN command starts before the entry is opened.
        /// </summary>
        public int WaitInterval { get; set; }

        public VPNConnection Clone()
        {
            var clone = (VPNConnection)this.MemberwiseClone();
            clone.AddOn = this.AddOn?.Clone();
            return clone;
        }
    }
}
