namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What saving one row (a licence, a user, a role, a vault...) did.
    /// </summary>
    public enum SaveDataRowResult
    {
        Error,

        Failed,

        Cancel,

        Valid,

        Added,

        Inserted,

        Create,

        Replaced,

        Updated,

        Update,
    }
}
