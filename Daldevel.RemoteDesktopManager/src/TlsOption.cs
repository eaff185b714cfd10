namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a database login must reach the server over an encrypted link (MySQL REQUIRE
    /// NONE, SSL or X509). Default leaves the login's current requirement as it is.
    /// </summary>
    public enum TlsOption
    {
        Default,

        OptionalSecuredConnection,

        MandatorySecuredConnection,

        MandatorySecuredConnectionVerifyServerCertificateIdentity,
    }
}
