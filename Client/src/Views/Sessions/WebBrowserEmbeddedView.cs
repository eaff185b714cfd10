/*
 * Shows an entry's URL in an embedded WebView inside a session tab. The public constructor creates
 * the native web view, gets its GTK widget and wraps both before passing them to the base view.
 * Connecting always succeeds at once, and StartSession opens WebBrowserUrlMain. Closing the tab
 * closes the web view, and no thumbnail or error message is ever produced.
 */
using Client.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Sessions
{
    /// <summary>
    /// The tab of a Web Browser entry: a WebView at the entry's URL; the page stays until the
    /// tab closes.
    /// </summary>
    public class WebBrowserEmbeddedView : EmbeddedSessionView
    {
        private readonly WebView webView;

        public WebBrowserEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode)
            : this(connection, openConnectionMode, WebView.NewWebView())
        {
        }

        /// <summary>
        /// webview_get_view gives the GTK widget of the native web view, so the wrapper holds both
        /// handles.
        /// </summary>
        private WebBrowserEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode, System.IntPtr webview)
            : this(connection, openConnectionMode, new WebView(webview, WebView.webview_get_view(webview)))
        {
        }

        private WebBrowserEmbeddedView(Connection connection, OpenConnectionMode openConnectionMode, WebView webView)
            : base(connection, openConnectionMode, webView)
        {
            this.webView = webView;
        }

        /// <summary>
        /// Always reports running, since the page has no process whose end would close the session.
        /// </summary>
        protected override bool IsSessionRunning => true;

        public override Gdk.Pixbuf GetThumbnail(int width, int height)
        {
            // No thumbnail is drawn for web pages; callers receive null.
            return null;
        }

        protected override int ConnectSession()
        {
            // Returns 0 at once, so a connection here never fails and no error message is
            // requested.
            return 0;
        }

        protected override void EndSession()
        {
            this.webView.CloseWebView();
        }

        protected override string GetConnectErrorMessage(int status)
        {
            // Never used in practice, because ConnectSession never returns a failure.
            return null;
        }

        protected override void StartSession()
        {
            // The URL is opened only after the connection has succeeded, which here happens at
            // once.
            this.webView.Open(this.Connection.WebBrowserUrlMain);
        }
    }
}
