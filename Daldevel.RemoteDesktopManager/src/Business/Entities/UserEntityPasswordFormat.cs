namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// How the password of a user kept in the data source's own tables (UserAccount.Password)
    /// is stored.
    /// </summary>
    public enum UserEntityPasswordFormat
    {
        Hashed,

        SHA1,

        SHA256,
    }
}
