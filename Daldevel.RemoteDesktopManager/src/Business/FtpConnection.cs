using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The FTP section of an entry (FTP, SFTP, SCP), also the server settings of an FTP data
    /// source: host, port, credentials, the SSH tunnel the built-in client may go through and its
    /// private key.
    /// </summary>
    [Serializable]
    public class FtpConnection : BasePrivateKeyConnection
    {
        /// <summary>
        /// Signs in anonymously: the entry then reports no user name or password.
        /// </summary>
        public bool Anonymous { get; set; }

        /// <summary>
        /// The external program used in the application sub mode.
        /// </summary>
        public FtpApplication Application { get; set; }

        /// <summary>
        /// Whether the server's command replies are written to LogPath.
        /// </summary>
        public bool CommandReplyLogEnabled { get; set; }

        public string FtpSshHost { get; set; }

        public string FtpSshPassword { get; set; }

        public int FtpSshPort { get; set; }

        public string FtpSshUserName { get; set; }

        public string Host { get; set; }

        public string LogPath { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// The password of the proxy (UseProxy).
        /// </summary>
        public string ProxyPassword { get; set; }

        /// <summary>
        /// The port of the proxy; 0: the kind's usual port.
        /// </summary>
        public int ProxyPort { get; set; }

        public FtpProxyType ProxyType { get; set; }

        /// <summary>
        /// The host of the proxy the built-in client goes through (UseProxy).
        /// </summary>
        public string ProxyUrl { get; set; }

        public string ProxyUserName { get; set; }

        /// <summary>
        /// A session saved in the external program; when set, it is opened instead of the host.
        /// </summary>
        public string SessionName { get; set; }

        /// <summary>
        /// Whether the built-in client reaches the server through an SSH tunnel (FtpSsh*).
        /// </summary>
        public bool UseFtpOverSsh { get; set; }

        /// <summary>
        /// Whether the built-in client reaches the server through a proxy (Proxy*).
        /// </summary>
        public bool UseProxy { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// How much the built-in client writes to its log (CommandReplyLogEnabled).
        /// </summary>
        public int VerboseLevel { get; set; }

        public FtpConnection Clone()
        {
            return (FtpConnection)this.MemberwiseClone();
        }

    }
}
