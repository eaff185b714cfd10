namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The field of a SolroTiark account that holds its domain.
    /// </summary>
    public enum SolroTiarkDomainField
    {
        Address,
        SolroTiarkField
    }
}
