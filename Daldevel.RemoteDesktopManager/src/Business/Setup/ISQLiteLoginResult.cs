namespace Daldevel.RemoteDesktopManager.Business.Setup
{
    /// <summary>
    /// The answer of the SQLite password prompts.
    /// </summary>
    public interface ISQLiteLoginResult
    {
        bool Cancel { get; }

        string Password { get; }
    }
}
