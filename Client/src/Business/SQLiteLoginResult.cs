using Daldevel.RemoteDesktopManager.Business.Setup;

namespace Client.Business
{
    /// <summary>
    /// The answer of the SQLite password dialogs.
    /// </summary>
    public class SQLiteLoginResult : ISQLiteLoginResult
    {
        public SQLiteLoginResult(bool cancel, string password)
        {
            this.Cancel = cancel;
            this.Password = password;
        }

        public bool Cancel { get; }

        public string Password { get; }
    }
}
