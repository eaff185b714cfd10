/*
 * Checks Duo users and passcodes through Duo's authentication API. Both public methods go through
 * Call, which escapes and sorts the parameters into a form body, signs date, method, host, path
 * and body with an HMAC-SHA1 of the secret key, and POSTs the body. Answer then reads the reply's
 * result and shows Duo's message to the user when the result is not an accepted one. Network and
 * JSON errors come back as a reply of the same shape, so callers handle a single form.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel.Services.Models;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Duo's authentication API (v2), each call signed with the integration's secret key. The
    /// setting DuoUrl, when given, is the address that answers for every API host.
    /// </summary>
    public class DuoAuthenticationService : ISecurityManager
    {
        public bool IsDuoInfoValid(string integrationKey, string secretKey, string apiHostname, string userName)
        {
            // Either preauth result "auth" or "allow" counts as valid settings; any other result
            // shows Duo's message and gives false.
            var result = Call("/auth/v2/preauth", integrationKey, secretKey, apiHostname, "username", userName);
            return Answer(result, "auth", "allow");
        }

        /// <summary>
        /// Asks the user a Duo passcode and has Duo check it for the data source's Duo user.
        /// </summary>
        public IDuoAuthenticationResult Prompt(BaseConnectionDataSource dataSource)
        {
            var passcode = UIService.ShowPassPortalTwoFactorLogin("Duo");
            if (string.IsNullOrEmpty(passcode))
            {
                // An empty passcode means the user cancelled, so Duo is not called.
                return new DuoAuthenticationResult(true, false, null);
            }

            // The passcode is trimmed before it is sent; only the result "allow" lets the user in.
            var result = Call("/auth/v2/auth", dataSource.DuoIntegrationKey, dataSource.DuoSecretKey, dataSource.DuoApiHostname, "username", dataSource.DuoUsername, "factor", "passcode", "passcode", passcode.Trim());
            return new DuoAuthenticationResult(false, Answer(result, "allow"), passcode);
        }

        /// <summary>
        /// Whether Duo's result is one of those; else the user is told Duo's message.
        /// </summary>
        private static bool Answer(JObject reply, params string[] results)
        {
            // A failed Call has no "response" object, so the lookup gives null and the message
            // branch is taken.
            if (results.Contains((string)reply["response"]?["result"]))
            {
                return true;
            }

            // Duo's top-level "message" comes first, then the response's "status_msg".
            UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, (string)reply["message"] ?? (string)reply["response"]?["status_msg"]));
            return false;
        }

        /// <summary>
        /// POSTs the parameters (name, value, ...) to the path; Duo's reply, or a failure of its own
        /// form when Duo can't be reached.
        /// </summary>
        private static JObject Call(string path, string integrationKey, string secretKey, string host, params string[] parameters)
        {
            // Parameters are read as name/value pairs. An odd last name is dropped, null values
            // become empty, and the escaped pairs are sorted ordinally:
            // ("username","bob","factor","passcode") gives "factor=passcode&username=bob".
            var body = string.Join("&", Enumerable.Range(0, parameters.Length / 2)
                .Select(i => Uri.EscapeDataString(parameters[2 * i]) + "=" + Uri.EscapeDataString(parameters[2 * i + 1] ?? string.Empty))
                .OrderBy(p => p, StringComparer.Ordinal));
            // The same RFC 1123 date string is signed and sent as X-Duo-Date, so both must come
            // from this one value.
            var date = DateTime.UtcNow.ToString("r");
            string signature;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretKey ?? string.Empty)))
            {
                // The signed lines are the date, POST, the lowercased host, the path and the body,
                // joined by newlines; the digest is lower-case hex.
                signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", date, "POST", (host ?? string.Empty).ToLowerInvariant(), path, body))).ToHex(false).ToLowerInvariant();
            }

            try
            {
                var request = (HttpWebRequest)WebRequest.Create((ConfigurationManager.AppSettings["DuoUrl"] ?? "https://" + host) + path);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers["X-Duo-Date"] = date;
                // Basic authentication uses the integration key as the user name and the signature
                // as the password.
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(integrationKey + ":" + signature));
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                WebResponse response;
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = ex.Response;
                }

                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return JObject.Parse(reader.ReadToEnd());
                }
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException || ex is Newtonsoft.Json.JsonException)
            {
                LogManager.LogDebug(ex);
                // This reply is shaped like a Duo failure with no "response", so Answer shows this
                // message.
                return new JObject { ["stat"] = "FAIL", ["message"] = ex.Message };
            }
        }
    }
}
