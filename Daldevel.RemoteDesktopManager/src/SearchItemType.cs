namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The field a search criterion looks at (a multi-vault search knows the first five).
    /// </summary>
    public enum SearchItemType
    {
        Name,

        GroupName,

        ConnectionType,

        Creation,

        Modified,

        Description,

        Status,

        OS,

        Host,

        PasswordStrength,

        SecurityGroup,

        IsFavorite,

        Username,

        Domain,

        CustomField,

        Keyword,

        ContactReference,

        ServerRole,
    }
}
