namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The number of digits of a one-time code; the value is the digit count.
    /// </summary>
    public enum OTPCodeSize
    {
        Six = 6
    }
}
