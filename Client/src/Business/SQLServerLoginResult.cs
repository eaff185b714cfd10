using Daldevel.RemoteDesktopManager.Services;

namespace Client.Business
{
    /// <summary>
    /// What the SQL Server login window gave: the login, or Cancel.
    /// </summary>
    public class SQLServerLoginResult : ISQLServerLoginResult
    {
        public bool Cancel { get; set; }

        public string Database { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public bool RememberCredentials { get; set; }

        public string UserName { get; set; }
    }
}
