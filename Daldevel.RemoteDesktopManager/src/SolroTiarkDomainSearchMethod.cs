namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the domain of a SolroTiark credential is read from a field of its account.
    /// </summary>
    public enum SolroTiarkDomainSearchMethod
    {
        None,
        Field
    }
}
