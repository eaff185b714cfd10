namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Outcome of the SQL Server login window: what the user typed, or Cancel.
    /// </summary>
    public interface ISQLServerLoginResult
    {
        bool Cancel { get; }

        string Database { get; }

        string Domain { get; }

        string Password { get; }

        bool RememberCredentials { get; }

        string UserName { get; }
    }
}
