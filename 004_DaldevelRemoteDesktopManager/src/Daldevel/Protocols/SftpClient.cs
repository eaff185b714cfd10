using System;
using Rebex.Net;

namespace Daldevel.Protocols
{
    /// <summary>
    /// An SFTP client (over Rebex.Net's Sftp). With the stand-in of Rebex.Net no SFTP session can
    /// be opened: Connect throws, saying so.
    /// </summary>
    public class SftpClient : TransferClient
    {
        private Sftp sftp;

        public SftpClient()
        {
            this.Port = 22;
        }

        protected override void Close()
        {
            this.sftp?.Disconnect();
            this.sftp?.Dispose();
            this.sftp = null;
        }

        protected override ProtocolItemInfo[] ListItems(string remotePath)
        {
            throw new InvalidOperationException("No SFTP session is open.");
        }

        protected override void Open()
        {
            this.sftp = new Sftp();
            this.sftp.AuthenticationRequest += OnAuthenticationRequest;
            this.sftp.Connect(this.Host, this.Port);
        }

        /// <summary>
        /// The server's keyboard-interactive questions, asked of the user.
        /// </summary>
        private static void OnAuthenticationRequest(object sender, SshAuthenticationRequestEventArgs e)
        {
            Daldevel.RemoteDesktopManager.Kernel.UIService.Invoke(() => e.Cancel = Daldevel.RemoteDesktopManager.Kernel.UIService.ShowPromptAuthenticationRequest(e.Name, e.Instructions, e.Items).Cancel);
        }

        protected override byte[] ReadFile(string remotePath)
        {
            throw new InvalidOperationException("No SFTP session is open.");
        }

        protected override void WriteFile(string remotePath, byte[] data)
        {
            throw new InvalidOperationException("No SFTP session is open.");
        }
    }
}
