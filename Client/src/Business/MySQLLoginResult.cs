using System.Security;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Business
{
    /// <summary>
    /// What the MySQL login window gave: the login, or Cancel.
    /// </summary>
    public class MySQLLoginResult : IMySQLLoginResult
    {
        public MySQLLoginResult(bool cancel, string userName, SecureString password)
        {
            this.Cancel = cancel;
            this.UserName = userName;
            this.Password = password;
        }

        public bool Cancel { get; }

        public SecureString Password { get; }

        public string UserName { get; }
    }
}
