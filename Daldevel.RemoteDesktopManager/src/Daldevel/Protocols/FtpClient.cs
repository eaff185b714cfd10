/*
 * Moves whole files over FTP through a Rebex Ftp object, supplying the Open, Close, ListItems,
 * ReadFile and WriteFile members of TransferClient. Open builds the Ftp object, picks how it
 * reaches the server (a local SOCKS5 tunnel, a configured proxy or neither), then connects and
 * logs in. The other members all use the ftp field that Open sets, so they need Open first, and
 * Close clears that field again.
 */
using System.IO;
using System.Linq;
using System.Net;
using Rebex.Net;

namespace Daldevel.Protocols
{
    /// <summary>
    /// An FTP client (over Rebex.Net's Ftp).
    /// </summary>
    public class FtpClient : TransferClient
    {
        private Ftp ftp;

        public FtpClient()
        {
            this.Port = 21;
        }

        protected override void Close()
        {
            // Close can run before Open or twice: the null-conditional calls do nothing while ftp
            // is null, and setting it to null afterwards makes a repeated Close a no-op.
            this.ftp?.Disconnect();
            this.ftp?.Dispose();
            this.ftp = null;
        }

        protected override ProtocolItemInfo[] ListItems(string remotePath)
        {
            return this.ftp.GetList(remotePath)
                .Select(i => new ProtocolItemInfo { Name = i.Name, Size = i.Size, IsFile = i.IsFile, Modified = i.Modified })
                .ToArray();
        }

        protected override void Open()
        {
            this.ftp = new Ftp();
            // The tunnel check comes first, so a nonzero TunnelSocksPort causes any configured
            // proxy settings to be ignored.
            if (this.TunnelSocksPort != 0)
            {
                // The tunnel is a SOCKS5 listener on the loopback address at TunnelSocksPort, and
                // the control endpoint is set to ServerHost and ServerPort.
                this.ftp.Proxy = new Proxy { Host = "127.0.0.1", Port = this.TunnelSocksPort, ProxyType = Rebex.Net.ProxyType.Socks5 };
                this.ftp.ControlEndPoint = new DnsEndPoint(this.ServerHost, this.ServerPort);
            }
            else if (this.ProxyType != ProxyType.None && this.ProxyType != ProxyType.Ssh && !string.IsNullOrEmpty(this.ProxyHost))
            {
                // A proxy is used only when its type is neither None nor Ssh and a host is given.
                // The proxy password is revealed only at this point, and a null password stays
                // null.
                this.ftp.Proxy = new Proxy
                {
                    Host = this.ProxyHost,
                    Port = this.ProxyPort,
                    UserName = this.ProxyUser,
                    Password = this.ProxyPassword?.Reveal(),
                    ProxyType = ToRebex(this.ProxyType)
                };
            }

            this.ftp.Connect(this.Host, this.Port);
            // Login needs the connection made on the line above. A null Password passes null
            // instead of failing.
            this.ftp.Login(this.User, this.Password?.Reveal());
        }

        protected override byte[] ReadFile(string remotePath)
        {
            using (var stream = new MemoryStream())
            {
                // The whole remote file is buffered in memory before its bytes are returned.
                this.ftp.GetFile(remotePath, stream);
                return stream.ToArray();
            }
        }

        protected override void WriteFile(string remotePath, byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                this.ftp.PutFile(stream, remotePath);
            }
        }

        private static Rebex.Net.ProxyType ToRebex(ProxyType type)
        {
            switch (type)
            {
                case ProxyType.Socks4:
                    return Rebex.Net.ProxyType.Socks4;
                case ProxyType.Socks4a:
                    return Rebex.Net.ProxyType.Socks4a;
                case ProxyType.Socks5:
                    return Rebex.Net.ProxyType.Socks5;
                // Every type not listed above, HTTP for example, maps to HttpConnect. Open never
                // passes None or Ssh here.
                default:
                    return Rebex.Net.ProxyType.HttpConnect;
            }
        }
    }
}
