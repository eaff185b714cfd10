using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The options of the user's account on the online service and its sign-in.
    /// </summary>
    public partial class Option
    {
        /// <summary>
        /// The refresh tokens of the accounts signed in to the sign-in service, the last used
        /// first.
        /// </summary>
        private List<LucidRefreshToken> lucidRefreshTokens = new List<LucidRefreshToken>();

        /// <summary>
        /// The application password of the account (DaldevelAccountUsername) that the program
        /// signs in with, without the sign-in pages; kept encrypted in
        /// SafeDaldevelAccountApplicationPassword.
        /// </summary>
        [XmlIgnore]
        public string DaldevelAccountApplicationPassword
        {
            get
            {
                return string.IsNullOrEmpty(this.SafeDaldevelAccountApplicationPassword) ? string.Empty : EncryptionManager.DecryptBasic(this.SafeDaldevelAccountApplicationPassword, AccountKey());
            }

            set
            {
                this.SafeDaldevelAccountApplicationPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, AccountKey());
            }
        }

        /// <summary>
        /// The user's account on the online service.
        /// </summary>
        [DefaultValue("")]
        public string DaldevelAccountUsername { get; set; } = string.Empty;

        [XmlArrayItem("Token")]
        public List<LucidRefreshToken> LucidRefreshTokens
        {
            get { return this.lucidRefreshTokens; }
            set { this.lucidRefreshTokens = value ?? new List<LucidRefreshToken>(); }
        }

        [DefaultValue("")]
        public string SafeDaldevelAccountApplicationPassword { get; set; } = string.Empty;

        /// <summary>
        /// Whether the online service is signed in to with the former method: its own sign-in
        /// window while the service signs in.
        /// </summary>
        [DefaultValue(false)]
        public bool UseLegacyLoginMethod { get; set; }

        /// <summary>
        /// Keeps the account's refresh token, as the last used; with no account named, in place
        /// of the last one used (the one GetLucidRefreshToken gives then).
        /// </summary>
        public void AddLucidRefreshToken(string userName, string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                return;
            }

            lock (this.lucidRefreshTokens)
            {
                userName = string.IsNullOrEmpty(userName) ? this.lucidRefreshTokens.FirstOrDefault()?.UserName : userName;
                this.lucidRefreshTokens.RemoveAll(t => string.Equals(t.UserName, userName, StringComparison.OrdinalIgnoreCase));
                this.lucidRefreshTokens.Insert(0, new LucidRefreshToken { UserName = userName, SafeToken = EncryptionManager.EncryptBasic(refreshToken, AccountKey()) });
            }
        }

        /// <summary>
        /// The refresh token kept for the account; with no account named, the last one used.
        /// Null when none is kept.
        /// </summary>
        public string GetLucidRefreshToken(string userName)
        {
            lock (this.lucidRefreshTokens)
            {
                var token = string.IsNullOrEmpty(userName)
                    ? this.lucidRefreshTokens.FirstOrDefault()
                    : this.lucidRefreshTokens.FirstOrDefault(t => string.Equals(t.UserName, userName, StringComparison.OrdinalIgnoreCase));
                return string.IsNullOrEmpty(token?.SafeToken) ? null : EncryptionManager.DecryptBasic(token.SafeToken, AccountKey());
            }
        }

        public void RemoveLucidRefreshToken(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return;
            }

            lock (this.lucidRefreshTokens)
            {
                this.lucidRefreshTokens.RemoveAll(t => string.Equals(t.UserName, userName, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static string AccountKey()
        {
            return "{ONLINE-ACCOUNT-KEY}";
        }

        /// <summary>
        /// A refresh token of an account, kept encrypted.
        /// </summary>
        public class LucidRefreshToken
        {
            [XmlAttribute]
            public string UserName { get; set; }

            public string SafeToken { get; set; }
        }
    }
}
