using System;
using System.Configuration;
using System.Net;

namespace Daldevel.Utils
{
    public static class NetworkUtils
    {
        /// <summary>
        /// The address of the service that answers with the caller's public IP address as plain
        /// text; the PublicIPUrl setting of the program's configuration replaces it.
        /// </summary>
        public static string PublicIPServiceUrl => ConfigurationManager.AppSettings["PublicIPUrl"] ?? "https://api.ipify.org";

        /// <summary>
        /// The IP address this machine is seen with on the Internet, as the public IP service
        /// answers it; empty when the service cannot be reached or its answer is not an address.
        /// </summary>
        public static string GetPublicIPAddress()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(PublicIPServiceUrl);
                request.Timeout = 5000;
                using (var response = request.GetResponse())
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    var text = reader.ReadToEnd().Trim();
                    return IPAddress.TryParse(text, out var address) ? address.ToString() : string.Empty;
                }
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is NotSupportedException)
            {
                return string.Empty;
            }
        }
    }
}
