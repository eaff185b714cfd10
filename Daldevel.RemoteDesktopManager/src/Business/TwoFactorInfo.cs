using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The second factor a data source asks for before it opens.
    /// </summary>
    [Serializable]
    public class TwoFactorInfo
    {
        [DefaultValue(TwoFactorAuthenticationType.None)]
        public TwoFactorAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Whether a second factor is asked for.
        /// </summary>
        [XmlIgnore]
        public bool IsAvailable => this.AuthenticationType != TwoFactorAuthenticationType.None;

        /// <summary>
        /// Whether the data source has a second factor set up, so that the program can be locked
        /// behind it (LockManager).
        /// </summary>
        [XmlIgnore]
        public bool IsConfigured => this.AuthenticationType != TwoFactorAuthenticationType.None;

        public TwoFactorInfo Clone()
        {
            return (TwoFactorInfo)this.MemberwiseClone();
        }
    }
}
