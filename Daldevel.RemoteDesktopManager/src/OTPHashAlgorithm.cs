namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The HMAC hash a one-time code is computed with (RFC 6238).
    /// </summary>
    public enum OTPHashAlgorithm
    {
        Sha1
    }
}
