using System;
using System.IO;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The web client of a SolroTiark vault server: url is the server, applicationName its
    /// virtual directory. A sign-in gives a session token that the other calls send in the
    /// Authorization header. A call that fails is logged and gives null (an empty list for lists).
    /// </summary>
    public static class SolroTiarkManager
    {
        public static SolroTiarkAccount GetAccount(string url, string applicationName, string sessionToken, string accountID)
        {
            return Try(() => Call("GET", url, applicationName + "/api/accounts/" + Uri.EscapeDataString(accountID), sessionToken)?.ToObject<SolroTiarkAccount>());
        }

        /// <summary>
        /// The accounts of the safe whose name or user name holds the keywords (all when empty).
        /// </summary>
        public static SolroTiarkAccount[] GetAccounts(string url, string applicationName, string sessionToken, string safeName, string keywords)
        {
            var path = applicationName + "/api/accounts?safe=" + Uri.EscapeDataString(safeName) + "&search=" + Uri.EscapeDataString(keywords ?? string.Empty);
            return Try(() => Call("GET", url, path, sessionToken)?.ToObject<SolroTiarkAccount[]>()) ?? new SolroTiarkAccount[0];
        }

        public static string GetPassword(string url, string applicationName, string sessionToken, string accountID)
        {
            return Try(() => Call("GET", url, applicationName + "/api/accounts/" + Uri.EscapeDataString(accountID) + "/password", sessionToken)?.ToObject<string>());
        }

        /// <summary>
        /// The names of the safes the signed-in user may read.
        /// </summary>
        public static string[] GetSafes(string url, string applicationName, string sessionToken)
        {
            return Try(() => Call("GET", url, applicationName + "/api/safes", sessionToken)?.ToObject<string[]>());
        }

        /// <summary>
        /// Signs in; the session token, or null when the server refuses or can't be reached.
        /// </summary>
        public static string Login(string url, string applicationName, SolroTiarkApiVersion version, SolroTiarkAuthenticationMode authenticationMode, string username, string password)
        {
            var path = version == SolroTiarkApiVersion.v10 ? "/api/auth/" + authenticationMode + "/logon" : "/webservices/auth/logon";
            return Try(() => Call("POST", url, applicationName + path, null, new { username, password })?.ToObject<string>());
        }

        public static void Logoff(string url, string applicationName, SolroTiarkApiVersion version, string sessionToken)
        {
            Try(() => Call("POST", url, applicationName + (version == SolroTiarkApiVersion.v10 ? "/api/auth/logoff" : "/webservices/auth/logoff"), sessionToken, new { }));
        }

        private static JToken Call(string method, string url, string path, string sessionToken, object body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(PassPortalHelper.CombineWebPath(url, path));
            request.Method = method;
            request.Accept = "application/json";
            if (sessionToken != null)
            {
                request.Headers["Authorization"] = sessionToken;
            }

            if (body != null)
            {
                request.ContentType = "application/json";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(JsonConvert.SerializeObject(body));
                }
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                return text.Length == 0 ? null : JToken.Parse(text);
            }
        }

        private static T Try<T>(Func<T> call) where T : class
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return null;
            }
        }
    }
}
