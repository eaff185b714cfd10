using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The RDP section of an entry. The host (with its port) is kept in Connection.Url.
    /// </summary>
    [Serializable]
    public class RDPConnection
    {
        /// <summary>
        /// Milliseconds between the sign-in and the start of AfterLoginProgram (more than 0).
        /// </summary>
        public int AfterLoginDelay { get; set; } = 2000;

        /// <summary>
        /// A program the session starts on the remote computer (through Run) once signed in.
        /// </summary>
        public string AfterLoginProgram { get; set; }

        /// <summary>
        /// Whether the local microphone is redirected to the remote computer.
        /// </summary>
        public bool AudioCaptureRedirectionMode { get; set; }

        /// <summary>
        /// How many times an embedded session tries to reconnect after it was cut off.
        /// </summary>
        public int AutoReconnectionAttempts { get; set; } = 20;

        /// <summary>
        /// The height of the remote desktop when Connection.ScreenSize is Custom.
        /// </summary>
        public int CustomHeight { get; set; } = 768;

        /// <summary>
        /// The width of the remote desktop when Connection.ScreenSize is Custom.
        /// </summary>
        public int CustomWidth { get; set; } = 1024;

        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }

        public RDPGatewayProfileUsageMethod GatewayProfileUsageMethod { get; set; }

        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; }

        /// <summary>
        /// The virtual machine a Hyper-V console session shows.
        /// </summary>
        public string HyperVInstanceID { get; set; }

        /// <summary>
        /// The keyboard layout of the session, as the Windows layout number in decimal (e.g.
        /// "1033"); empty for the server's.
        /// </summary>
        public string KeyboardLayoutStr { get; set; }

        /// <summary>
        /// The load balancing information sent to a connection broker.
        /// </summary>
        public string LoadBalanceInfo { get; set; }

        /// <summary>
        /// Whether the session signs in before the remote desktop opens (Network Level
        /// Authentication).
        /// </summary>
        public bool NetworkLevelAuthentication { get; set; } = true;

        /// <summary>
        /// Whether the gateway is used only when the host does not answer a ping.
        /// </summary>
        public bool PingForGateway { get; set; }

        /// <summary>
        /// Whether the gateway signs in with the session's own credentials.
        /// </summary>
        public bool PromptCredentialOnce { get; set; }

        /// <summary>
        /// Whether the folders of RedirectedDrives are redirected.
        /// </summary>
        public bool RedirectDrivesMac { get; set; }

        /// <summary>
        /// Local folders redirected to the remote computer (full paths).
        /// </summary>
        public string[] RedirectedDrives { get; set; } = new string[0];

        /// <summary>
        /// Whether the user's home folder is redirected.
        /// </summary>
        public bool RedirectHomeMac { get; set; }

        /// <summary>
        /// Whether the whole local file system is redirected.
        /// </summary>
        public bool RedirectRootMac { get; set; }

        /// <summary>
        /// Whether the session shows a single remote application rather than the desktop.
        /// </summary>
        public bool RemoteApp { get; set; }

        public string RemoteApplicationCmdLine { get; set; }

        public string RemoteApplicationProgram { get; set; }

        /// <summary>
        /// Whether the session signs in in restricted admin mode (no credentials sent to the
        /// remote computer).
        /// </summary>
        public bool RestrictedAdminMode { get; set; }

        public RDPScreenSizingMode ScreenSizingMode { get; set; }

        /// <summary>
        /// Whether typed characters are sent as Unicode rather than as key scan codes; Inherited
        /// takes the options' choice.
        /// </summary>
        public DefaultBoolean SendInputAsUnicode { get; set; } = DefaultBoolean.Inherited;

        /// <summary>
        /// Whether the session may use TLS.
        /// </summary>
        public bool TlsSecurity { get; set; } = true;

        /// <summary>
        /// Whether a Hyper-V console session opens in enhanced session mode.
        /// </summary>
        public bool UseEnhancedSessionMode { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// The folder the credential picker of the RD gateway lists, when its credential is
        /// chosen at connect time.
        /// </summary>
        public string GatewayCredentialConnectionGroup { get; set; }

        /// <summary>
        /// The ID of the entry (or the fixed ID of a special choice) the RD gateway's credentials
        /// are taken from.
        /// </summary>
        public string GatewayCredentialConnectionID { get; set; }

        /// <summary>
        /// The item of the linked credential's outside vault the RD gateway uses.
        /// </summary>
        public string GatewayCredentialDynamicValue { get; set; }

        /// <summary>
        /// The domain of the account that signs in to the RD gateway.
        /// </summary>
        public string GatewayDomain { get; set; }

        /// <summary>
        /// The RD gateway the session goes through.
        /// </summary>
        public string GatewayHostname { get; set; }

        public string GatewayPassword { get; set; }

        /// <summary>
        /// The private vault entry the RD gateway's credentials come from.
        /// </summary>
        public string GatewayPersonalConnectionID { get; set; }

        /// <summary>
        /// The name searched in the private vault for the RD gateway's credentials.
        /// </summary>
        public string GatewayPrivateVaultSearchString { get; set; }

        public string GatewayUserName { get; set; }

        public string Password { get; set; }

        public RDPType RDPType { get; set; }

        public string UserName { get; set; }

        public RDPConnection Clone()
        {
            var clone = (RDPConnection)this.MemberwiseClone();
            clone.RedirectedDrives = (string[])this.RedirectedDrives?.Clone();
            return clone;
        }
    }
}
