namespace Daldevel.IdentityModel
{
    /// <summary>
    /// A sign-in browser that runs inside a sign-in window of its own (AuthenticationWindow),
    /// the window that the legacy sign-in shows while the service signs in.
    /// </summary>
    public class LucidDecorator : IDaldevelAuthenticationBrowser
    {
        private readonly IDaldevelAuthenticationBrowser browser;

        public LucidDecorator(IDaldevelAuthenticationBrowser browser, IAuthenticationDialog authenticationWindow)
        {
            this.browser = browser;
            this.AuthenticationWindow = authenticationWindow;
        }

        public event DaldevelAuthenticationBrowserClosingEventHandler OnClosing
        {
            add { this.browser.OnClosing += value; }
            remove { this.browser.OnClosing -= value; }
        }

        public event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating
        {
            add { this.browser.OnNavigating += value; }
            remove { this.browser.OnNavigating -= value; }
        }

        public IAuthenticationDialog AuthenticationWindow { get; }

        public void Close()
        {
            this.browser.Close();
        }

        public void Open(string url)
        {
            this.browser.Open(url);
        }
    }
}
