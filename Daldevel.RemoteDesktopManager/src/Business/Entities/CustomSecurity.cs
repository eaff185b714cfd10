using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What a user or role may do beyond the plain rights: the groups where adding, editing or
    /// deleting is denied, the roles given, what may be kept offline, and the user's settings.
    /// </summary>
    [Serializable]
    public class CustomSecurity
    {
        /// <summary>
        /// The Azure AD domain that external users of a SQL Azure database are federated with;
        /// their login is "name_domain#EXT#@" that domain.
        /// </summary>
        public string AzureADFederation { get; set; }

        /// <summary>
        /// Whether the user is a user of the database itself (SQL Server contained database),
        /// without a server login.
        /// </summary>
        public bool ContainedDatabaseUser { get; set; }

        public Guid[] CustomRoles { get; set; } = new Guid[0];

        /// <summary>
        /// Whether the program leaves the user's server login and rights alone (they are managed
        /// on the server).
        /// </summary>
        public bool DisableSqlUserManagement { get; set; }

        public Guid[] DenyAdd { get; set; } = new Guid[0];

        public Guid[] DenyDelete { get; set; } = new Guid[0];

        public Guid[] DenyEdit { get; set; } = new Guid[0];

        /// <summary>
        /// Whether the user signs in to the server with the Windows account.
        /// </summary>
        public bool IntegratedSecurity { get; set; }

        public OfflineMode OfflineMode { get; set; } = OfflineMode.NotSet;

        /// <summary>
        /// Whether the user's login must use an encrypted link to the server.
        /// </summary>
        public TlsOption TlsOption { get; set; }

        /// <summary>
        /// The user's settings as they are stored (XML).
        /// </summary>
        public string UserSettingsValue { get; set; }
    }
}
