namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The gender of a contact or passport holder; None when it is not given.
    /// </summary>
    public enum Gender
    {
        None,
        Male,
        Female
    }
}
