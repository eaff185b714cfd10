namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A request received from the browser extension by the browser linker; handed with its
    /// response to a RequestHandler (HttpBrowserLinkerDefinition).
    /// </summary>
    public class HttpBrowserLinkerRequest
    {
    }
}
