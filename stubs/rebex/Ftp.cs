// Stand-in for Rebex.Net's FTP client (Rebex FTP, a paid library that is not to be used here):
// the calls the project makes, handed on to FluentFTP.
using System;
using System.IO;
using System.Linq;
using System.Net;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;

namespace Rebex.Net
{
    /// <summary>
    /// An FTP session: Connect, Login, then file calls, Disconnect.
    /// </summary>
    public class Ftp : IDisposable
    {
        private FtpClient client;
        private string host;
        private int port;

        /// <summary>
        /// The proxy the session goes through (None: direct).
        /// </summary>
        public Proxy Proxy { get; set; } = new Proxy();

        /// <summary>
        /// Where the control connection goes instead of through the SOCKS5 proxy (a port
        /// forwarded to the server), none: through it. SSH.NET's SOCKS5 end can pass on what the
        /// server says first (the FTP greeting) ahead of its own reply.
        /// </summary>
        public DnsEndPoint ControlEndPoint { get; set; }

        public bool IsConnected => this.client?.IsConnected == true;

        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// Remembers the server; the connection is made by Login, which has the credentials.
        /// </summary>
        public void Connect(string serverName, int serverPort = 21)
        {
            this.host = serverName;
            this.port = serverPort <= 0 ? 21 : serverPort;
            this.client = this.CreateClient(null);
        }

        /// <summary>
        /// Signs in; throws FtpException when the server refuses or can't be reached.
        /// </summary>
        public void Login(string userName, string password)
        {
            if (this.host == null)
            {
                throw new InvalidOperationException("Connect first.");
            }

            this.client?.Dispose();
            var credentials = string.IsNullOrEmpty(userName) ? new NetworkCredential("anonymous", "anonymous@") : new NetworkCredential(userName, password ?? string.Empty);
            this.client = this.CreateClient(credentials);
            this.Run(() => this.client.Connect());
            this.IsAuthenticated = true;
        }

        public void Disconnect()
        {
            if (this.client != null && this.client.IsConnected)
            {
                this.Run(() => this.client.Disconnect());
            }

            this.IsAuthenticated = false;
        }

        public void Dispose()
        {
            this.client?.Dispose();
            this.client = null;
        }

        public bool FileExists(string remotePath)
        {
            return this.Run(() => this.client.FileExists(remotePath));
        }

        /// <summary>
        /// Writes the remote file into the stream; the bytes read.
        /// </summary>
        public long GetFile(string remotePath, Stream outputStream)
        {
            return this.Run(() =>
            {
                if (!this.client.DownloadBytes(out var data, remotePath))
                {
                    throw new FtpException("The file could not be read: " + remotePath);
                }

                outputStream.Write(data, 0, data.Length);
                return (long)data.Length;
            });
        }

        /// <summary>
        /// The items of a folder, or the one item of a file path (none when it does not exist).
        /// </summary>
        public FtpItemCollection GetList(string path)
        {
            return this.Run(() =>
            {
                var items = new FtpItemCollection();
                foreach (var item in this.client.GetListing(path ?? string.Empty))
                {
                    items.Add(new FtpItem(item.Name, item.Size, item.Type == FtpObjectType.File, item.Modified));
                }

                if (items.Count == 0 && !string.IsNullOrEmpty(path) && this.client.FileExists(path))
                {
                    items.Add(new FtpItem(Path.GetFileName(path), this.client.GetFileSize(path), true, DateTime.MinValue));
                }

                return items;
            });
        }

        /// <summary>
        /// Writes the stream to the remote file, replacing it (its folders are made); the bytes
        /// written.
        /// </summary>
        public long PutFile(Stream sourceStream, string remotePath)
        {
            return this.Run(() =>
            {
                using (var buffer = new MemoryStream())
                {
                    sourceStream.CopyTo(buffer);
                    var status = this.client.UploadBytes(buffer.ToArray(), remotePath, FtpRemoteExists.Overwrite, true);
                    if (status == FtpStatus.Failed)
                    {
                        throw new FtpException("The file could not be written: " + remotePath);
                    }

                    return buffer.Length;
                }
            });
        }

        public void DeleteFile(string remotePath)
        {
            this.Run(() => this.client.DeleteFile(remotePath));
        }

        public void CreateDirectory(string remotePath)
        {
            this.Run(() => this.client.CreateDirectory(remotePath));
        }

        private FtpClient CreateClient(NetworkCredential credentials)
        {
            var config = new FtpConfig { ConnectTimeout = 15000, ReadTimeout = 15000, DataConnectionConnectTimeout = 15000 };
            if (this.Proxy == null || this.Proxy.ProxyType == ProxyType.None)
            {
                return credentials == null ? new FtpClient(this.host, this.port, config) : new FtpClient(this.host, credentials, this.port, config);
            }

            var profile = new FtpProxyProfile
            {
                ProxyHost = this.Proxy.Host,
                ProxyPort = this.Proxy.Port,
                ProxyCredentials = string.IsNullOrEmpty(this.Proxy.UserName) ? null : new NetworkCredential(this.Proxy.UserName, this.Proxy.Password),
                FtpHost = this.host,
                FtpPort = this.port,
                FtpCredentials = credentials
            };
            FtpClient client;
            switch (this.Proxy.ProxyType)
            {
                case ProxyType.Socks4:
                    client = new FtpClientSocks4Proxy(profile);
                    break;
                case ProxyType.Socks4a:
                    client = new FtpClientSocks4aProxy(profile);
                    break;
                case ProxyType.Socks5:
                    client = this.ControlEndPoint == null ? new FtpClientSocks5Proxy(profile) : new ForwardedControlClient(profile, this.ControlEndPoint);
                    break;
                default:
                    client = new FtpClientHttp11Proxy(profile);
                    break;
            }

            client.Config = config;
            return client;
        }

        private void Run(Action action)
        {
            this.Run(() =>
            {
                action();
                return 0;
            });
        }

        private T Run<T>(Func<T> action)
        {
            if (this.client == null)
            {
                throw new InvalidOperationException("Connect first.");
            }

            try
            {
                return action();
            }
            catch (FtpException)
            {
                throw;
            }
            catch (Exception ex) when (ex is FluentFTP.Exceptions.FtpException || ex is IOException || ex is System.Net.Sockets.SocketException || ex is TimeoutException || ex is AggregateException)
            {
                throw new FtpException(ex.GetBaseException().Message, ex);
            }
        }

        /// <summary>
        /// FluentFTP's SOCKS5 client with the control connection made straight to an end point.
        /// </summary>
        private sealed class ForwardedControlClient : FtpClientSocks5Proxy
        {
            private readonly DnsEndPoint control;

            public ForwardedControlClient(FtpProxyProfile profile, DnsEndPoint control) : base(profile)
            {
                this.control = control;
            }

            protected override void Connect(FtpSocketStream stream)
            {
                stream.Connect(this.control.Host, this.control.Port, this.Config.InternetProtocolVersions);
            }
        }
    }
}
