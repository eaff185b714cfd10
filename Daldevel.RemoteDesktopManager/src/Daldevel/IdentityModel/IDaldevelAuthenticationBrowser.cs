namespace Daldevel.IdentityModel
{
    /// <summary>
    /// A browser that shows the sign-in pages of the sign-in service and tells where it goes.
    /// </summary>
    public interface IDaldevelAuthenticationBrowser
    {
        event DaldevelAuthenticationBrowserClosingEventHandler OnClosing;

        event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating;

        /// <summary>
        /// Ends the sign-in as done (the page reached is the answer).
        /// </summary>
        void Close();

        void Open(string url);
    }
}
