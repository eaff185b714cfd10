namespace Daldevel.Protocols
{
    /// <summary>
    /// The answer to an SSH server's key.
    /// </summary>
    public enum SshServerAuthenticationResponse
    {
        Reject,

        Accept,

        /// <summary>
        /// Go on without checking the key's fingerprint.
        /// </summary>
        SkipKeyFingerprint,
    }
}
