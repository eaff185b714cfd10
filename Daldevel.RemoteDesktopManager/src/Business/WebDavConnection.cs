using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a WebDAV entry: the server, its port, the credentials (none when Anonymous),
    /// and the private key and SSH credentials used when the server is reached over SSH.
    /// </summary>
    [Serializable]
    public class WebDavConnection : BasePrivateKeyConnection
    {
        /// <summary>
        /// Signs in anonymously: the entry then reports no user name or password.
        /// </summary>
        public bool Anonymous { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string SshPassword { get; set; }

        public string SshUserName { get; set; }

        public string UserName { get; set; }

        public WebDavConnection Clone()
        {
            return (WebDavConnection)this.MemberwiseClone();
        }

    }
}
