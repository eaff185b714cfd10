using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The terminal section of an entry (SSH port forward and the built-in terminals): the host,
    /// its port, the credentials, the private key and the port forwards.
    /// </summary>
    [Serializable]
    public class TerminalConnection : BasePrivateKeyConnection
    {
        /// <summary>
        /// The commands typed in the terminal once signed in, one a line.
        /// </summary>
        public string AfterLoginCommands { get; set; }

        public string ColorANSIBlack { get; set; } = "#000000";

        public string ColorANSIBlackBold { get; set; } = "#555555";

        public string ColorANSIBlue { get; set; } = "#5555FF";

        public string ColorANSIBlueBold { get; set; } = "#0000BB";

        public string ColorANSICyan { get; set; } = "#00BBBB";

        public string ColorANSICyanBold { get; set; } = "#55FFFF";

        public string ColorANSIGreen { get; set; } = "#00BB00";

        public string ColorANSIGreenBold { get; set; } = "#55FF55";

        public string ColorANSIMagenta { get; set; } = "#BB00BB";

        public string ColorANSIMagentaBold { get; set; } = "#FF55FF";

        public string ColorANSIRed { get; set; } = "#BB0000";

        public string ColorANSIRedBold { get; set; } = "#FF5555";

        public string ColorANSIWhite { get; set; } = "#BBBBBB";

        public string ColorANSIWhiteBold { get; set; } = "#FFFFFF";

        public string ColorANSIYellow { get; set; } = "#BBBB00";

        public string ColorANSIYellowBold { get; set; } = "#FFFF55";

        public string ColorCursorColor { get; set; } = "#00FF00";

        public string ColorCursorText { get; set; } = "#000000";

        public string ColorDefaultBackground { get; set; } = "#000000";

        public string ColorDefaultForeground { get; set; } = "#BBBBBB";

        /// <summary>
        /// Whether the terminal uses the colours of the options or the entry's own (Color*).
        /// </summary>
        public TerminalColorMode ColorMode { get; set; }

        /// <summary>
        /// The character set of the terminal (e.g. "UTF-8").
        /// </summary>
        public string Encoding { get; set; } = "UTF-8";

        /// <summary>
        /// The text after which the terminal types the password, when the server asks for it in
        /// the terminal rather than through SSH.
        /// </summary>
        public string ExpectedPasswordPrompt { get; set; } = string.Empty;

        /// <summary>
        /// The family of the terminal's monospace font.
        /// </summary>
        public string Font { get; set; } = "Monospace";

        /// <summary>
        /// The size of the terminal's font, in points.
        /// </summary>
        public int FontSize { get; set; } = 11;

        /// <summary>
        /// The SSH server the session goes through to reach the host; empty for none.
        /// </summary>
        public string GatewayHost { get; set; }

        /// <summary>
        /// The port of the gateway; 0 for the usual SSH port.
        /// </summary>
        public int GatewayHostPort { get; set; }

        public string GatewayPassword { get; set; }

        public string GatewayUsername { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// The port of the host; 0 for the protocol's usual one.
        /// </summary>
        public int HostPort { get; set; }

        /// <summary>
        /// Seconds between the keep-alive messages sent to the server; 0 for none.
        /// </summary>
        public int KeepAliveInterval { get; set; }

        /// <summary>
        /// The number of lines the terminal keeps above the screen.
        /// </summary>
        public int MaxScrollbackLines { get; set; } = 1000;

        public string Password { get; set; }

        public List<TerminalPortForward> PortForwards { get; set; } = new List<TerminalPortForward>();

        public string ProxyHost { get; set; }

        public int ProxyHostPort { get; set; }

        /// <summary>
        /// Whether the session goes through the proxy of ProxyHost.
        /// </summary>
        public ProxyMode ProxyMode { get; set; }

        public string ProxyPassword { get; set; }

        public TelnetTerminalProxyType ProxyType { get; set; }

        public string ProxyUsername { get; set; }

        /// <summary>
        /// Whether new output scrolls the terminal back to the bottom; Default follows the
        /// options.
        /// </summary>
        public DefaultBoolean ResetScrollOnDisplay { get; set; } = DefaultBoolean.Default;

        /// <summary>
        /// Whether the session lets programs of the host draw windows on the local X server.
        /// </summary>
        public bool UseX11Forwarding { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// The X authority file with the cookie the forwarded programs present; empty for the
        /// user's usual one.
        /// </summary>
        public string X11AuthorityFilePath { get; set; } = string.Empty;

        /// <summary>
        /// The local X display the forwarded programs draw on (e.g. "localhost:0"); empty for the
        /// one of the session.
        /// </summary>
        public string X11DisplayLocation { get; set; } = string.Empty;

        public X11AuthenticationProtocol X11Protocol { get; set; } = X11AuthenticationProtocol.MitMagicCookie1;

        public TerminalConnection Clone()
        {
            var clone = (TerminalConnection)this.MemberwiseClone();
            clone.PortForwards = this.PortForwards?.Select(portForward => portForward?.Clone()).ToList();
            return clone;
        }

    }
}
