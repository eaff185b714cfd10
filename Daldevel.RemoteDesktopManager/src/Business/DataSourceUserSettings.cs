/*
 * Holds a data source's per-user password manager accounts for XML serialization. Each secret has
 * a plain property that XML ignores and a Safe property that is stored. The plain setter encrypts
 * into the Safe property and the getter decrypts from it, both with one fixed key. IsEmpty tests
 * the stored forms, so it never decrypts.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user's own settings of one data source: the accounts of the password managers that
    /// its entries read credentials from. Secrets are kept encrypted (the Safe... members).
    /// </summary>
    [Serializable]
    public class DataSourceUserSettings
    {
        [DefaultValue("")]
        public string AzureKeyVaultClientID { get; set; } = string.Empty;

        /// <summary>
        /// Not serialized; only SafeAzureKeyVaultClientSecret reaches the XML.
        /// </summary>
        [XmlIgnore]
        public string AzureKeyVaultClientSecret
        {
            get { return Decrypt(this.SafeAzureKeyVaultClientSecret); }
            set { this.SafeAzureKeyVaultClientSecret = Encrypt(value); }
        }

        [DefaultValue("")]
        public string AzureKeyVaultUrl { get; set; } = string.Empty;

        /// <summary>
        /// True only when every account field is empty; for secrets it reads the Safe forms
        /// directly.
        /// </summary>
        [XmlIgnore]
        public bool IsEmpty => string.IsNullOrEmpty(this.AzureKeyVaultClientID) && string.IsNullOrEmpty(this.SafeAzureKeyVaultClientSecret) && string.IsNullOrEmpty(this.AzureKeyVaultUrl)
                               && string.IsNullOrEmpty(this.OnePasswordUsername) && string.IsNullOrEmpty(this.SafeOnePasswordPassword) && string.IsNullOrEmpty(this.SafeOnePasswordSecretKey)
                               && string.IsNullOrEmpty(this.SolroTiarkUsername) && string.IsNullOrEmpty(this.SafeSolroTiarkPassword);

        [XmlIgnore]
        public string OnePasswordPassword
        {
            get { return Decrypt(this.SafeOnePasswordPassword); }
            set { this.SafeOnePasswordPassword = Encrypt(value); }
        }

        [XmlIgnore]
        public string OnePasswordSecretKey
        {
            get { return Decrypt(this.SafeOnePasswordSecretKey); }
            set { this.SafeOnePasswordSecretKey = Encrypt(value); }
        }

        [DefaultValue("")]
        public string OnePasswordUsername { get; set; } = string.Empty;

        /// <summary>
        /// When set directly, this must already hold encrypted text, since the plain property
        /// decrypts it with Key.
        /// </summary>
        [DefaultValue("")]
        public string SafeAzureKeyVaultClientSecret { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SafeOnePasswordPassword { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SafeOnePasswordSecretKey { get; set; } = string.Empty;

        [DefaultValue("")]
        public string SafeSolroTiarkPassword { get; set; } = string.Empty;

        [XmlIgnore]
        public string SolroTiarkPassword
        {
            get { return Decrypt(this.SafeSolroTiarkPassword); }
            set { this.SafeSolroTiarkPassword = Encrypt(value); }
        }

        [DefaultValue("")]
        public string SolroTiarkUsername { get; set; } = string.Empty;

        public DataSourceUserSettings Clone()
        {
            // All members are strings, so the copy is independent of the original.
            return (DataSourceUserSettings)this.MemberwiseClone();
        }

        private static string Decrypt(string value)
        {
            // Null or empty maps to empty both ways, so an unset secret is stored as an empty
            // string rather than encrypted.
            return string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.DecryptBasic(value, Key());
        }

        private static string Encrypt(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key());
        }

        private static string Key()
        {
            // Every instance uses the same key, so values stored by one are read by any other.
            return "{DATA-SOURCE-USER-SETTINGS-KEY}";
        }
    }
}
