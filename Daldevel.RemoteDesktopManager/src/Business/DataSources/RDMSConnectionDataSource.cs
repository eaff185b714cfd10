namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The data source kept by a server of the program (its users, roles and password
    /// management). This program reaches no such server, so this kind of data source is never
    /// the current one; the code that treats it apart (password management offered by the server)
    /// knows it by this class.
    /// </summary>
    public abstract class RDMSConnectionDataSource : BaseConnectionDataSource
    {
        /// <summary>
        /// What the server said of itself when the data source connected.
        /// </summary>
        public RDMSServerInfo ServerInfo { get; protected set; } = new RDMSServerInfo();
    }
}
