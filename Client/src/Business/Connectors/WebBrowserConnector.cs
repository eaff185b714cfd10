/*
 * Handles Web Browser entries without an embedded session: connecting hands the entry's main URL
 * to WebBrowserService and returns a result that carries only the same connection.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Business.Connectors
{
    /// <summary>
    /// Opens a Web Browser entry's URL in the user's browser.
    /// </summary>
    public class WebBrowserConnector : BaseConnector
    {
        public WebBrowserConnector(ConnectionTypeDescriptor descriptor) : base(descriptor, false)
        {
        }

        public override ConnectionResult Connect(Connection connection)
        {
            // The main URL is passed as stored on the entry; nothing here checks or completes it,
            // so an empty value goes to the browser service as it is.
            WebBrowserService.OpenBrowser(connection.WebBrowserUrlMain);
            return new ConnectionResult(connection);
        }
    }
}
