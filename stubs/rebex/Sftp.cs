// Stand-in for Rebex.Net's SFTP client (Rebex SFTP is not to be used here). FluentFTP, which this
// stand-in hands on to, speaks FTP and FTPS only: an SFTP session can't be opened, and Connect
// says so.
using System;

namespace Rebex.Net
{
    public class Sftp : IDisposable
    {
        /// <summary>
        /// Raised when the server asks keyboard-interactive questions while signing in; this
        /// stand-in opens no session, so it never asks.
        /// </summary>
#pragma warning disable CS0067
        public event EventHandler<SshAuthenticationRequestEventArgs> AuthenticationRequest;
#pragma warning restore CS0067

        public Proxy Proxy { get; set; } = new Proxy();

        public bool IsConnected => false;

        /// <summary>
        /// Throws: no SFTP client is available to this stand-in.
        /// </summary>
        public void Connect(string serverName, int serverPort = 22)
        {
            throw new NotSupportedException($"SFTP ({serverName}:{serverPort}) is not available: the stand-in of Rebex.Net hands on to FluentFTP, which speaks FTP and FTPS only.");
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }
    }
}
