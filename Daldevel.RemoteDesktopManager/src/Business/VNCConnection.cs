using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The VNC section of an entry (VNC and Apple Remote Desktop): where the server is, how the
    /// session signs in and how it shows the remote screen.
    /// </summary>
    [Serializable]
    public class VNCConnection
    {
        /// <summary>
        /// Which display the session shows when the server offers several and the mode is Auto
        /// (0 for the first).
        /// </summary>
        public int SelectDisplayIndex { get; set; }

        /// <summary>
        /// What an ARD session asks for when someone is signed in at the Mac.
        /// </summary>
        public ARDSessionSelectRequestType ARDSessionSelectRequestType { get; set; }

        public VNCAuthentificationType AuthentificationType { get; set; }

        /// <summary>
        /// Whether the clipboard stays out of the session (neither side's text reaches the
        /// other).
        /// </summary>
        public bool DisableClipboard { get; set; }

        /// <summary>
        /// The server, without its port.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// The domain of MsUser.
        /// </summary>
        public string MsDomain { get; set; }

        /// <summary>
        /// The password of MsUser.
        /// </summary>
        public string MsPassword { get; set; }

        /// <summary>
        /// The user name of a sign-in with user name (MS-Logon, ARD); empty for a plain VNC
        /// password.
        /// </summary>
        public string MsUser { get; set; }

        /// <summary>
        /// The VNC password, used when there is no MsUser.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The server's port; 0 or less means VNC's 5900.
        /// </summary>
        public int Port { get; set; }

        public VNCEncoding PreferredEncoding { get; set; }

        /// <summary>
        /// Whether the remote screen is scaled to fit the tab, rather than shown at its own size.
        /// </summary>
        public bool Scaled { get; set; }

        public VNCSelectDisplayMode SelectDisplayMode { get; set; }

        public VNCConnection Clone()
        {
            return (VNCConnection)this.MemberwiseClone();
        }
    }
}
