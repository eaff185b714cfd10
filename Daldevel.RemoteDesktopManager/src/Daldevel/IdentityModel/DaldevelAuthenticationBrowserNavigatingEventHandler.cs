using System;

namespace Daldevel.IdentityModel
{
    /// <summary>
    /// The browser reached uri.
    /// </summary>
    public delegate void DaldevelAuthenticationBrowserNavigatingEventHandler(IDaldevelAuthenticationBrowser sender, Uri uri);
}
