using System;
using System.Net;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The proxy that the program's web requests go through: the machine's (the http_proxy and
    /// no_proxy of the environment), except for this machine itself, reached directly.
    /// </summary>
    public static class ProxyManager
    {
        public static void ApplyProxy(HttpWebRequest webRequest)
        {
            if (webRequest == null)
            {
                return;
            }

            if (webRequest.RequestUri.IsLoopback)
            {
                webRequest.Proxy = null;
                return;
            }

            var proxy = WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            webRequest.Proxy = proxy;
        }
    }
}
