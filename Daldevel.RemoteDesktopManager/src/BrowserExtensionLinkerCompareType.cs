namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the browser extension matches a page address with the address of a web entry.
    /// </summary>
    public enum BrowserExtensionLinkerCompareType
    {
        BaseDomain,
        Hostname,
        Regex,
        RegularExpression
    }
}
