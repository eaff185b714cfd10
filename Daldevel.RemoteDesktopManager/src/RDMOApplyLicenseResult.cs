namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The answer of the online service to a licence serial sent to be applied to the account.
    /// </summary>
    public enum RDMOApplyLicenseResult
    {
        Unknown,

        Success,

        InvalidSerial,

        Refused,
    }
}
