using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The wallet of a cryptocurrency cold storage data entry.
    /// </summary>
    [Serializable]
    public class CryptocurrencyStorage
    {
        /// <summary>
        /// The address others send funds to; it is not secret.
        /// </summary>
        public string PublicAddress { get; set; }

        public CryptocurrencyStorage Clone()
        {
            return (CryptocurrencyStorage)this.MemberwiseClone();
        }
    }
}
