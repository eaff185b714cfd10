namespace Daldevel.Protocols
{
    /// <summary>
    /// A line of a transfer client's log.
    /// </summary>
    public delegate void LogEventHandler(object sender, LogType type, string message);

    /// <summary>
    /// Asks whether the SSH server's key is accepted.
    /// </summary>
    public delegate SshServerAuthenticationResponse SshServerAuthenticationEventHandler(object sender, SshServerAuthenticationCode code, string fingerprint);
}
