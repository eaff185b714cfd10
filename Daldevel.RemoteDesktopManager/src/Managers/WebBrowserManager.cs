using System;
using System.IO;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Reading and writing files of the web (the online drive's files, at their signed
    /// addresses).
    /// </summary>
    public static class WebBrowserManager
    {
        /// <summary>
        /// Reads the file if it changed since the date (If-Modified-Since): OK with its bytes and
        /// date, NotModified, or the refusal's status (Forbidden for an address that expired...).
        /// Null when the server can't be reached.
        /// </summary>
        public static ModifiedSinceResponse ReadBytesFromWebIfModifiedSince(string url, DateTime modifiedSince)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 60000;
            if (modifiedSince > new DateTime(1900, 1, 1))
            {
                request.IfModifiedSince = modifiedSince;
            }

            ProxyManager.ApplyProxy(request);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (response)
                {
                    return Read(response);
                }
            }
            catch (WebException ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the text (UTF-8) to the file at the address (PUT); throws the WebException of a
        /// refusal.
        /// </summary>
        public static void SaveFileStreamToWeb(string url, string content)
        {
            var data = Encoding.UTF8.GetBytes(content ?? string.Empty);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.ContentType = "application/octet-stream";
            request.ContentLength = data.Length;
            request.Timeout = 60000;
            ProxyManager.ApplyProxy(request);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            using (request.GetResponse())
            {
            }
        }

        private static ModifiedSinceResponse Read(HttpWebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var buffer = new MemoryStream())
            {
                stream?.CopyTo(buffer);
                var lastModified = response.Headers[HttpResponseHeader.LastModified];
                return new ModifiedSinceResponse
                {
                    StatusCode = response.StatusCode,
                    ByteArray = buffer.ToArray(),
                    LastModified = string.IsNullOrEmpty(lastModified) ? DateTime.MinValue : response.LastModified
                };
            }
        }
    }
}
