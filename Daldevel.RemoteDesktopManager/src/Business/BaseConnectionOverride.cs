using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the current user uses instead of an entry's own settings, for one OverrideMode: a link
    /// to a credential entry (CredentialConnectionID, ...), a credential embedded in the
    /// override (CredentialsConnection), or plain user name, domain and password.
    /// </summary>
    [Serializable]
    public class BaseConnectionOverride
    {
        /// <summary>
        /// The entry the override is for.
        /// </summary>
        public Guid ConnectionID { get; set; }

        public string CredentialConnectionGroup { get; set; }

        /// <summary>
        /// The credential entry (or the fixed ID of a special choice) the user takes the
        /// credentials from; empty when the override keeps its own values.
        /// </summary>
        public string CredentialConnectionID { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialDynamicValue { get; set; }

        /// <summary>
        /// The credential section the override's link is resolved with.
        /// </summary>
        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();

        /// <summary>
        /// A whole credential entry embedded in the override; null when the override links to one
        /// or keeps plain values.
        /// </summary>
        public Connection CredentialsConnection { get; set; }

        public string Domain { get; set; }

        public OverrideMode Mode { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The private vault entry the credentials come from.
        /// </summary>
        public string PersonalCredentialConnectionID { get; set; }

        public string UserName { get; set; }
    }
}
