namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where an entry takes the credentials it signs in with. Each source is kept in the entry's
    /// CredentialConnectionID as a fixed ID (a linked entry keeps the empty GUID and its path);
    /// the settings pages of sessions and of folders name the same sources differently, so each
    /// source has both names.
    /// </summary>
    public enum CredentialSourceMode
    {
        /// <summary>
        /// No credentials (an empty ID).
        /// </summary>
        None,

        NoCredentials = None,

        /// <summary>
        /// The credentials of the folder the entry is in.
        /// </summary>
        Inherited,

        FromParent = Inherited,

        /// <summary>
        /// The credentials of the entry that holds this one.
        /// </summary>
        ParentEntry,

        KeePass = ParentEntry,

        /// <summary>
        /// Another entry of the data source, chosen in a list.
        /// </summary>
        SessionEntry,

        EntrySelection = SessionEntry,

        /// <summary>
        /// Credentials kept inside the entry itself.
        /// </summary>
        SessionCredentials,

        EmbeddedConnection = SessionCredentials,

        /// <summary>
        /// The user's own credentials, kept in the user's settings.
        /// </summary>
        MyPersonalSetting,

        HardCodedCredentials = MyPersonalSetting,

        /// <summary>
        /// An entry of the user's private vault, chosen in a list.
        /// </summary>
        MyPersonalCredentials,

        PrivateEntrySelection = MyPersonalCredentials,

        /// <summary>
        /// Asked each time the entry opens.
        /// </summary>
        PasswordManagement,

        Prompt = PasswordManagement,

        /// <summary>
        /// The credentials of the signed-in user of the computer.
        /// </summary>
        Windows,

        TokenFactory = Windows,

        /// <summary>
        /// The password management settings of the server.
        /// </summary>
        PasswordManagementSettings,

        SolroTiark = PasswordManagementSettings,

        /// <summary>
        /// The system credential manager: asked for.
        /// </summary>
        AskCredentialManager,

        Wayk = AskCredentialManager,

        /// <summary>
        /// The system credential manager: a user name and password.
        /// </summary>
        UsernamePasswordCredentialManager,

        KeyPass = UsernamePasswordCredentialManager,

        /// <summary>
        /// The system credential manager: a certificate.
        /// </summary>
        CertificateCredentialManager,

        Delinea = CertificateCredentialManager,

        /// <summary>
        /// The system credential manager: a smart card.
        /// </summary>
        SmartCardCredentialManager,

        Gnome = SmartCardCredentialManager,
    }
}
