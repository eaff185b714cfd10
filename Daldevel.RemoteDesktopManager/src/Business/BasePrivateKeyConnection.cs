using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The private key settings that the SSH-capable entry sections (PuTTY, terminal, FTP,
    /// WebDAV) keep, and their hand-over to and from DataPrivateKey.
    /// </summary>
    [Serializable]
    public abstract class BasePrivateKeyConnection
    {
        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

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
