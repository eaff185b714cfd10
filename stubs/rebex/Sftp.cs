// Stand-in for Rebex.Net's SFTP client (Rebex SFTP is not to be used here). FluentFTP, which this
// stand-in hands on to, speaks FTP and FTPS only: an SFTP session can't be opened, and Connect
// says so.
using System;

namespace Rebex.Net
{
    public class Sftp : IDisposable
    {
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
