namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Who checks the user name and password when signing in to a SolroTiark vault server.
    /// </summary>
    public enum SolroTiarkAuthenticationMode
    {
        SolroTiark,
        LDAP,
        Windows
    }
}
