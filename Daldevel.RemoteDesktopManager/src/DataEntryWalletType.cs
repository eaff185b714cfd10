namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of card a digital wallet data entry holds.
    /// </summary>
    public enum DataEntryWalletType
    {
        DriverLicense,
        SocialSecurityNumber,
        Membership
    }
}
