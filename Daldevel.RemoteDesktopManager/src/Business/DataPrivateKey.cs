/*
 * Holds an entry's private key settings as plain members. IsEqual compares them all, treating null
 * and empty text alike, and Clone makes a memberwise copy. CredentialInheritedResolver compares
 * against a fresh instance with IsEqual to tell whether any key setting is present.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The private key settings of an entry, handed between the entry sections and the type
    /// descriptors (GetPrivateKey / SetPrivateKey).
    /// </summary>
    [Serializable]
    public class DataPrivateKey
    {
        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        /// <summary>
        /// Whether both hold the same settings; a null and an empty string count as equal, and two
        /// nulls are equal.
        /// </summary>
        public static bool IsEqual(DataPrivateKey privateKey1, DataPrivateKey privateKey2)
        {
            if (ReferenceEquals(privateKey1, privateKey2))
            {
                return true;
            }

            if (privateKey1 == null || privateKey2 == null)
            {
                return false;
            }

            // For example, PrivateKeyData that is null on one side and empty on the other still
            // counts as equal, but a different type or prompt flag does not.
            return privateKey1.PrivateKeyType == privateKey2.PrivateKeyType
                && privateKey1.PrivateKeyPromptForPassPhrase == privateKey2.PrivateKeyPromptForPassPhrase
                && SameText(privateKey1.PrivateKeyConnectionID, privateKey2.PrivateKeyConnectionID)
                && SameText(privateKey1.PrivateKeyData, privateKey2.PrivateKeyData)
                && SameText(privateKey1.PrivateKeyFileName, privateKey2.PrivateKeyFileName)
                && SameText(privateKey1.PrivateKeyOverridePassword, privateKey2.PrivateKeyOverridePassword)
                && SameText(privateKey1.PrivateKeyOverrideUsername, privateKey2.PrivateKeyOverrideUsername)
                && SameText(privateKey1.PrivateKeyPassPhrase, privateKey2.PrivateKeyPassPhrase);
        }

        public DataPrivateKey Clone()
        {
            // Every member is a string, bool or enum, so the copy shares nothing that can be
            // changed.
            return (DataPrivateKey)this.MemberwiseClone();
        }

        private static bool SameText(string text1, string text2)
        {
            // The comparison is ordinal, so text that differs only in case is not equal.
            return string.Equals(text1 ?? string.Empty, text2 ?? string.Empty, StringComparison.Ordinal);
        }
    }
}
