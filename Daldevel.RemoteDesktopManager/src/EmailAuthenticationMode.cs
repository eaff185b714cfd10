namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an e-mail account signs in to its POP3, IMAP or SMTP server.
    /// </summary>
    public enum EmailAuthenticationMode
    {
        None,
        Password,
        EncryptedPassword,
        Ntlm,
        OAuth2
    }
}
