namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The browser a web entry opens in; its name is the entry's sub-type. BuiltIn, Firefox and
    /// Chrome are engines shown in a tab of the program, the others external browsers
    /// (MozillaFirefox and GoogleChrome being the installed applications), DaldevelWebDriver the
    /// program's own automated browser.
    /// </summary>
    public enum WebBrowserApplication
    {
        None,
        BuiltIn,
        Firefox,
        Chrome,
        IE11WithHeader,
        Safari,
        Opera,
        Edge,
        MozillaFirefox,
        GoogleChrome,
        DaldevelWebDriver
    }
}
