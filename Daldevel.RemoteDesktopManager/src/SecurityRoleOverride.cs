namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an entry's own security replaces the one it inherits: Lock closes it to everyone but
    /// administrators.
    /// </summary>
    public enum SecurityRoleOverride
    {
        Default,

        Lock,
    }
}
