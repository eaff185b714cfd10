/*
 * Moves files over SFTP through an SSH.NET client, supplying the TransferClient members. Open
 * builds the client from the connection info and connects it through the base class's SSH helpers.
 * The other members use that client until Close disposes it and clears the field.
 */
using System.IO;
using System.Linq;
using Ssh = Renci.SshNet;

namespace Daldevel.Protocols
{
    /// <summary>
    /// An SFTP client (over SSH.NET): signs in with the private key, the password or the server's
    /// keyboard-interactive questions, the server's key going to AskServerKey.
    /// </summary>
    public class SftpClient : TransferClient
    {
        private Ssh.SftpClient sftp;

        public SftpClient()
        {
            this.Port = 22;
        }

        protected override void Close()
        {
            // The null checks make Close harmless before Open and on a repeated call.
            this.sftp?.Disconnect();
            this.sftp?.Dispose();
            this.sftp = null;
        }

        protected override ProtocolItemInfo[] ListItems(string remotePath)
        {
            // A missing path gives an empty list instead of an error.
            if (!this.sftp.Exists(remotePath))
            {
                return new ProtocolItemInfo[0];
            }

            var item = this.sftp.Get(remotePath);
            // A directory lists its children, with the "." and ".." entries removed. A file path
            // lists just that file.
            var items = item.IsDirectory ? this.sftp.ListDirectory(remotePath).Where(i => i.Name != "." && i.Name != "..") : new[] { item };
            return items.Select(i => new ProtocolItemInfo { Name = i.Name, Size = i.Length, IsFile = i.IsRegularFile, Modified = i.LastWriteTime }).ToArray();
        }

        protected override void Open()
        {
            // The connection goes to ServerHost and ServerPort. Host and Port are not used here.
            this.sftp = new Ssh.SftpClient(this.CreateSshConnectionInfo(this.ServerHost, this.ServerPort, this.User, this.Password));
            this.ConnectSsh(this.sftp);
        }

        protected override byte[] ReadFile(string remotePath)
        {
            return this.sftp.ReadAllBytes(remotePath);
        }

        /// <summary>
        /// Writes the file, replacing it; its missing folders are made.
        /// </summary>
        protected override void WriteFile(string remotePath, byte[] data)
        {
            var parts = remotePath.Split('/');
            // Each folder above the file is created in turn. For example, "/a/b/c.txt" splits into
            // "", "a", "b" and "c.txt". The loop skips the empty root, checks "/a" and then
            // "/a/b", and never joins the file name itself.
            for (var i = 1; i < parts.Length; i++)
            {
                var folder = string.Join("/", parts, 0, i);
                if (folder.Length > 0 && !this.sftp.Exists(folder))
                {
                    this.sftp.CreateDirectory(folder);
                }
            }

            using (var stream = new MemoryStream(data))
            {
                // The true argument lets an existing file be overwritten.
                this.sftp.UploadFile(stream, remotePath, true);
            }
        }
    }
}
