namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The answer of the online service to a backup saved, starred or annotated there.
    /// </summary>
    public enum RDMOSaveBackupResult
    {
        Unknown,

        Success,

        Error,

        AccessDenied,

        QuotaExceeded,
    }
}
