using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The terminal section of an entry (SSH port forward and the built-in terminals): the host,
    /// its port, the credentials, the private key and the port forwards.
    /// </summary>
    [Serializable]
    public class TerminalConnection
    {
        public string Host { get; set; }

        /// <summary>
        /// The port of the host; 0 for the protocol's usual one.
        /// </summary>
        public int HostPort { get; set; }

        public string Password { get; set; }

        public List<TerminalPortForward> PortForwards { get; set; } = new List<TerminalPortForward>();

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public string Username { get; set; }

        public TerminalConnection Clone()
        {
            var clone = (TerminalConnection)this.MemberwiseClone();
            clone.PortForwards = this.PortForwards?.Select(portForward => portForward?.Clone()).ToList();
            return clone;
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
