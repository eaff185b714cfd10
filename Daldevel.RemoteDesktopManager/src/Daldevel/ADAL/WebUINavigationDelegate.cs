using System;

namespace Daldevel.ADAL
{
    /// <summary>
    /// The sign-in window reached uri; html is the last page it showed (null before any).
    /// </summary>
    public delegate void WebUINavigationDelegate(IWebUI sender, Uri uri, string html);
}
