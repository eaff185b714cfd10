namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What protects a data source's offline copy.
    /// </summary>
    public enum OfflineSecurity
    {
        /// <summary>
        /// A key made from the machine and the data source only.
        /// </summary>
        CleartextPassword,

        /// <summary>
        /// A key that also holds the user's offline password.
        /// </summary>
        UserPassword,
    }
}
