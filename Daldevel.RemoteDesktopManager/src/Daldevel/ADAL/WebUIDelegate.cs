namespace Daldevel.ADAL
{
    /// <summary>
    /// The sign-in window has closed.
    /// </summary>
    public delegate void WebUIDelegate(IWebUI sender);
}
