namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A role of the server an entry opens (Connection.IsOfServerRole).
    /// </summary>
    public enum ServerFeatureRole
    {
        /// <summary>
        /// A Hyper-V host, reached through its virtual machine console.
        /// </summary>
        HyperV,
    }
}
