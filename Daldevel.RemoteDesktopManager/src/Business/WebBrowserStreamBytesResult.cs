/*
 * Pairs a downloaded byte array with the HttpWebResponse it came from. The parameterless
 * constructor leaves both null so they can be set later.
 */
using System.Net;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebBrowserStreamBytesResult
    {
        public WebBrowserStreamBytesResult()
        {
        }

        public WebBrowserStreamBytesResult(byte[] byteArray, HttpWebResponse httpResponse)
        {
            ByteArray = byteArray;
            HttpResponse = httpResponse;
        }

        public byte[] ByteArray { get; set; }

        public HttpWebResponse HttpResponse { get; set; }
    }
}
