namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an import of entries did.
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// The entries saved to the data source, as saved (with their new IDs).
        /// </summary>
        public Connection[] Connections { get; set; } = new Connection[0];
    }
}
