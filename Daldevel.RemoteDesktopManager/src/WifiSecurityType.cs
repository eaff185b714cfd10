namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The security of the wireless network a Wi-Fi data entry describes.
    /// </summary>
    public enum WifiSecurityType
    {
        None,
        WEP,
        WPA,
        WPA2,
        WPA3
    }
}
