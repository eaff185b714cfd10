namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The web API of a SolroTiark vault server; only v10 signs in with a chosen authentication
    /// mode.
    /// </summary>
    public enum SolroTiarkApiVersion
    {
        v10,
        v9
    }
}
