namespace Daldevel.Protocols
{
    /// <summary>
    /// Why an SSH server's key is shown for approval.
    /// </summary>
    public enum SshServerAuthenticationCode
    {
        UnknownKey,

        ChangedKey,
    }
}
