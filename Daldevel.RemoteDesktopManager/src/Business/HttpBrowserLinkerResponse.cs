namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The answer that a RequestHandler (HttpBrowserLinkerDefinition) fills for a request of the
    /// browser extension.
    /// </summary>
    public class HttpBrowserLinkerResponse
    {
    }
}
