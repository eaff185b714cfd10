namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The data provider used with a stored connection string.
    /// </summary>
    public enum ConnectionStringDataProviderType
    {
        Native,
        SqlClient,
        OleDb,
        OleDbBase64
    }
}
