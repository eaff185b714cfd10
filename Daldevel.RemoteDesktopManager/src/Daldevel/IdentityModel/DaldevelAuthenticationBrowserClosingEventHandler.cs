namespace Daldevel.IdentityModel
{
    /// <summary>
    /// The browser is closing.
    /// </summary>
    public delegate void DaldevelAuthenticationBrowserClosingEventHandler(IDaldevelAuthenticationBrowser sender);
}
