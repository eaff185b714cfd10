namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kinds of item a new entry can be, as the add window offers them.
    /// </summary>
    public enum ItemTypeEnum
    {
        /// <summary>
        /// A session (an entry that opens something).
        /// </summary>
        Session,

        /// <summary>
        /// A folder.
        /// </summary>
        Group,

        DataEntry,

        /// <summary>
        /// A credential entry, of one of the credential types.
        /// </summary>
        CredentialEntry,

        /// <summary>
        /// Credentials kept inside a session, of one of the credential types.
        /// </summary>
        SessionDynamicCredential,
    }
}
