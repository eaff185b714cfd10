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

        public TwoFactorInfo Clone()
        {
            return (TwoFactorInfo)this.MemberwiseClone();
        }
    }
}
