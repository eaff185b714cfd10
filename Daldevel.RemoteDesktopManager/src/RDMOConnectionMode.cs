namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a data source of the online service signs in.
    /// </summary>
    public enum RDMOConnectionMode
    {
        /// <summary>
        /// With the account of the data source (user name, then the sign-in service).
        /// </summary>
        DefaultConnection,
    }
}
