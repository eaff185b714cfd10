namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a SQL Server data source signs in: a SQL Server login, the Windows account
    /// (integrated), Windows credentials typed in, or Azure Active Directory.
    /// </summary>
    public enum SqlServerLoginMode
    {
        Sql,

        Integrated,

        Windows,

        ActiveDirectoryIntegrated,
    }
}
