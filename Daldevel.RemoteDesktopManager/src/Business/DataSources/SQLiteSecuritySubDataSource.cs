namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The security of a SQLite file: a file has no users, roles or vaults of its own, so the
    /// one local user may do everything; the file itself may be protected by a password.
    /// </summary>
    public class SQLiteSecuritySubDataSource : DatabaseSecuritySubDataSource
    {
        public override string ConnectionProtocol => "SQLite";

        public override bool IsSupported => false;
    }
}
