using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a WebDAV entry: the server, its port, the credentials (none when Anonymous),
    /// and the private key and SSH credentials used when the server is reached over SSH.
    /// </summary>
    [Serializable]
    public class WebDavConnection
    {
        /// <summary>
        /// Signs in anonymously: the entry then reports no user name or password.
        /// </summary>
        public bool Anonymous { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public string SshPassword { get; set; }

        public string SshUserName { get; set; }

        public string UserName { get; set; }

        public WebDavConnection Clone()
        {
            return (WebDavConnection)this.MemberwiseClone();
        }

        /// <summary>
        /// Takes the key settings; null clears them.
        /// </summary>
        public void SetPrivateKey(DataPrivateKey privateKey)
        {
            this.PrivateKeyType = privateKey?.PrivateKeyType ?? default(PrivateKeyType);
            this.PrivateKeyData = privateKey?.PrivateKeyData;
            this.PrivateKeyFileName = privateKey?.PrivateKeyFileName;
            this.PrivateKeyPassPhrase = privateKey?.PrivateKeyPassPhrase;
            this.PrivateKeyPromptForPassPhrase = privateKey?.PrivateKeyPromptForPassPhrase ?? false;
        }

        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyType = this.PrivateKeyType,
                PrivateKeyData = this.PrivateKeyData,
                PrivateKeyFileName = this.PrivateKeyFileName,
                PrivateKeyPassPhrase = this.PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = this.PrivateKeyPromptForPassPhrase
            };
        }
    }
}
