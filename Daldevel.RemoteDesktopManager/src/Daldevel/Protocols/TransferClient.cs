using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Kernel;
using Rebex.Net;
using Ssh = Renci.SshNet;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A client of a file transfer server. Connect signs in (and raises Connected); List, Download
    /// and Upload each raise Completed once done, GetCompletedTransfers then giving the commands
    /// completed since it was last asked (the one just done first). A failure is thrown to the
    /// caller, and written to the log.
    /// </summary>
    public abstract class TransferClient : IDisposable
    {
        private readonly List<ProtocolCommand> completed = new List<ProtocolCommand>();
        private long lastId;
        private Ssh.SshClient tunnel;

        public event EventHandler Completed;

        public event EventHandler Connected;

        public event LogEventHandler Log;

        public event SshServerAuthenticationEventHandler SshServerAuthentication;

        public string Host { get; set; }

        /// <summary>
        /// Whether the commands and replies are written to the log (Log).
        /// </summary>
        public bool IsCommandReplyLogEnabled { get; set; }

        public SecretString Password { get; set; }

        public int Port { get; set; }

        public string ProxyHost { get; set; }

        public SecretString ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyUser { get; set; }

        /// <summary>
        /// The text of the private key of the SSH tunnel.
        /// </summary>
        public string SshKeyData { get; set; }

        public SecretString SshKeyPassword { get; set; }

        public string SshKeyPath { get; set; }

        public ConnectionState State { get; private set; }

        /// <summary>
        /// Where Open connects: the server, or the local end of the SSH tunnel (ProxyType Ssh
        /// with a ProxyHost), a port forwarded to the server.
        /// </summary>
        protected string ServerHost => this.TunnelPort == 0 ? this.Host : "127.0.0.1";

        protected int ServerPort => this.TunnelPort == 0 ? this.Port : this.TunnelPort;

        /// <summary>
        /// The local SOCKS5 port of the SSH tunnel, 0 without one: its connections (FTP's passive
        /// data connections) go through the SSH connection too.
        /// </summary>
        protected int TunnelSocksPort { get; private set; }

        private int TunnelPort { get; set; }

        public string User { get; set; }

        public short VerboseLevel { get; set; }

        public void Connect()
        {
            this.Run("connect to " + this.Host + ":" + this.Port, () =>
            {
                try
                {
                    if (this.ProxyType == ProxyType.Ssh && !string.IsNullOrEmpty(this.ProxyHost))
                    {
                        this.OpenTunnel();
                    }

                    this.Open();
                }
                catch (Exception)
                {
                    this.CloseTunnel();
                    throw;
                }
                this.State = ConnectionState.Connected;
            });
            this.WriteLog(LogType.Info, "Connected to " + this.Host);
            this.Connected?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            if (this.State != ConnectionState.Connected)
            {
                return;
            }

            this.State = ConnectionState.Disconnected;
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                this.WriteLog(LogType.Error, ex.Message);
            }

            this.CloseTunnel();
        }

        public virtual void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Reads the remote file into the buffer (as many bytes as it holds).
        /// </summary>
        public void Download(string remotePath, byte[] buffer)
        {
            byte[] data = null;
            this.Run("download " + remotePath, () => data = this.ReadFile(remotePath));
            Array.Copy(data, buffer, Math.Min(data.Length, buffer.Length));
            // The FTP and SFTP data sources read DeleteFile as the end of a read.
            this.Complete(ResultType.DeleteFile);
        }

        /// <summary>
        /// The commands completed since the last call, the one just done first.
        /// </summary>
        public ProtocolCommand[] GetCompletedTransfers()
        {
            lock (this.completed)
            {
                var commands = this.completed.AsEnumerable().Reverse().ToArray();
                this.completed.Clear();
                return commands;
            }
        }

        /// <summary>
        /// Lists a folder, or the one file of the path (no item when it does not exist).
        /// </summary>
        public void List(string remotePath)
        {
            ProtocolItemInfo[] items = null;
            this.Run("list " + remotePath, () => items = this.ListItems(remotePath));
            this.Complete(ResultType.Get, items);
        }

        /// <summary>
        /// Writes the bytes to the remote file, replacing it.
        /// </summary>
        public void Upload(byte[] data, string remotePath)
        {
            this.Run("upload " + remotePath, () => this.WriteFile(remotePath, data ?? new byte[0]));
            this.Complete(ResultType.Put);
        }

        /// <summary>
        /// Asks the user's code whether the SSH server's key is accepted; accepted when nobody
        /// answers.
        /// </summary>
        protected SshServerAuthenticationResponse AskServerKey(SshServerAuthenticationCode code, string fingerprint)
        {
            return this.SshServerAuthentication?.Invoke(this, code, fingerprint) ?? SshServerAuthenticationResponse.Accept;
        }

        protected abstract void Close();

        /// <summary>
        /// The SSH sign-in to the server as the user: with the private key (SshKeyData, else
        /// SshKeyPath, with SshKeyPassword), the password, then the server's keyboard-interactive
        /// questions, asked of the user.
        /// </summary>
        protected Ssh.ConnectionInfo CreateSshConnectionInfo(string host, int port, string user, SecretString password)
        {
            var methods = new List<Ssh.AuthenticationMethod>();
            var passphrase = this.SshKeyPassword == null || this.SshKeyPassword.IsEmpty ? null : this.SshKeyPassword.Reveal();
            if (!string.IsNullOrEmpty(this.SshKeyData))
            {
                methods.Add(new Ssh.PrivateKeyAuthenticationMethod(user, new Ssh.PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(this.SshKeyData)), passphrase)));
            }
            else if (!string.IsNullOrEmpty(this.SshKeyPath))
            {
                methods.Add(new Ssh.PrivateKeyAuthenticationMethod(user, new Ssh.PrivateKeyFile(this.SshKeyPath, passphrase)));
            }

            if (password != null && !password.IsEmpty)
            {
                methods.Add(new Ssh.PasswordAuthenticationMethod(user, password.Reveal()));
            }

            var questions = new Ssh.KeyboardInteractiveAuthenticationMethod(user);
            questions.AuthenticationPrompt += OnAuthenticationPrompt;
            methods.Add(questions);
            return new Ssh.ConnectionInfo(host, port, user, methods.ToArray());
        }

        /// <summary>
        /// Connects the SSH client, its server's key going to AskServerKey. From the UI thread it
        /// connects on a worker while the windows go on, so that the keyboard-interactive
        /// questions can be asked there.
        /// </summary>
        protected void ConnectSsh(Ssh.BaseClient client)
        {
            client.HostKeyReceived += (sender, e) => e.CanTrust = this.AskServerKey(SshServerAuthenticationCode.UnknownKey, e.FingerPrintSHA256) != SshServerAuthenticationResponse.Reject;
            UIService.ShowWaitProgress("Connecting to " + client.ConnectionInfo.Host, client.Connect);
        }

        protected abstract ProtocolItemInfo[] ListItems(string remotePath);

        protected abstract void Open();

        protected abstract byte[] ReadFile(string remotePath);

        protected abstract void WriteFile(string remotePath, byte[] data);

        protected void WriteLog(LogType type, string message)
        {
            if (this.IsCommandReplyLogEnabled)
            {
                this.Log?.Invoke(this, type, message);
            }
        }

        /// <summary>
        /// The server's keyboard-interactive questions, asked of the user; a cancel ends the
        /// sign-in. A round without questions (the server's last one) is answered as it is. The
        /// busy window of the connection, which would take the input, goes first.
        /// </summary>
        private static void OnAuthenticationPrompt(object sender, Renci.SshNet.Common.AuthenticationPromptEventArgs e)
        {
            if (e.Prompts.Count == 0)
            {
                return;
            }

            var items = new SshAuthenticationRequestItemCollection();
            items.AddRange(e.Prompts.Select(p => new SshAuthenticationRequestItem(p.Request, !p.IsEchoed)));
            var cancel = true;
            UIService.Invoke(() =>
            {
                UIService.HideWaitProgress();
                cancel = UIService.ShowPromptAuthenticationRequest(e.Username, e.Instruction, items).Cancel;
            });
            if (cancel)
            {
                throw new OperationCanceledException("The sign-in was cancelled.");
            }

            for (var i = 0; i < items.Count; i++)
            {
                e.Prompts[i].Response = items[i].Response;
            }
        }

        private void CloseTunnel()
        {
            this.tunnel?.Dispose();
            this.tunnel = null;
            this.TunnelPort = 0;
            this.TunnelSocksPort = 0;
        }

        private void OpenTunnel()
        {
            this.tunnel = new Ssh.SshClient(this.CreateSshConnectionInfo(this.ProxyHost, this.ProxyPort, this.ProxyUser, this.ProxyPassword));
            this.ConnectSsh(this.tunnel);
            var forward = new Ssh.ForwardedPortLocal("127.0.0.1", 0, this.Host, (uint)this.Port);
            this.tunnel.AddForwardedPort(forward);
            forward.Start();
            this.TunnelPort = (int)forward.BoundPort;
            var socks = new Ssh.ForwardedPortDynamic("127.0.0.1", 0);
            this.tunnel.AddForwardedPort(socks);
            socks.Start();
            this.TunnelSocksPort = (int)socks.BoundPort;
        }

        private void Complete(ResultType type, ProtocolItemInfo[] items = null)
        {
            lock (this.completed)
            {
                this.completed.Add(new ProtocolCommand(new IntPtr(Interlocked.Increment(ref this.lastId)), type, items));
            }

            this.Completed?.Invoke(this, EventArgs.Empty);
        }

        private void Run(string what, Action action)
        {
            this.WriteLog(LogType.Command, what);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                this.WriteLog(LogType.Error, ex.Message);
                throw new IOException($"Unable to {what}: {ex.Message}", ex);
            }
        }
    }
}
