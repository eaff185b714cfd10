/*
 * Wraps a remote password service's web API in static methods. Each method builds a GET URL with
 * CombineWebPath, reads the whole response body and parses it as JSON with a top-level status
 * flag, an errors array and a results node. RequestUser is the login step: it can finish a
 * two-factor exchange through a UI prompt, and it yields a key, a secret and a passphrase.
 * GetAuthenticationToken turns a key and secret into a token, and the listing calls and
 * GetClientPassword take that token. GetClientsPasswords calls GetCredentialTypes and refreshes a
 * static credential list that every caller shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json.Linq;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class PassPortalHelper
    {
        private const string DEBUG_LINE = "PassPortalHelper: {0}";

        /// <summary>
        /// Sent as the app query parameter, URL-encoded, by GetAuthenticationToken only.
        /// </summary>
        private const string PASSPORTAL_APP_ID = "<PASSPORTAL_APP_ID>";

        /// <summary>
        /// Cache of credential types. Every GetClientsPasswords call empties and refills it before
        /// resolving credential names. Being static, it is shared by all callers and threads.
        /// </summary>
        private static readonly List<PassPortalCredential> passPortalCredentials =
            new List<PassPortalCredential>();

        public static bool CanGetClient(string endPoint, string token, string userId, int clientId)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "CanGetClient called"));
            return true;
        }

        public static string CombineWebPath(string path1, string path2)
        {
            if (path1 == null)
            {
                path1 = string.Empty;
            }

            // Stripping every leading slash or backslash keeps the join to a single separator.
            // path2 must not be null, because StripStartSlash calls StartsWith on it.
            path2 = StripStartSlash(path2);

            if (path1.EndsWith("/"))
            {
                return path1 + path2;
            }
            return path1 + "/" + path2;
        }

        /// <summary>
        /// Exchanges a key and secret for a user id and token. On failure, only Response and
        /// Message are filled.
        /// </summary>
        public static PassPortalAuthenticationResult GetAuthenticationToken(string url, string key, string secret)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "GetAuthenticationToken called"));
            var path = $"/api/auth?key={WebUtility.UrlEncode(key)}&secret={WebUtility.UrlEncode(secret)}&app={WebUtility.UrlEncode(PASSPORTAL_APP_ID)}";
            var request = (HttpWebRequest)WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            // GetResponse throws a WebException for error HTTP statuses and network failures, so
            // these reach the caller as exceptions, not as a result with Response false. The same
            // holds for every request in this class.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        // A null body stream yields null instead of a result object, so callers
                        // must check for null as well as Response.
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            // Expects status (bool), an errors array whose first entry has error_text on failure,
            // and results on success. A missing node makes the indexers below throw.
            var objects = JObject.Parse(resultStr);

            var result = new PassPortalAuthenticationResult();

            result.Response = objects["status"].Value<bool>();

            // If something is wrong, we only need the message and the status.
            if (!result.Response)
            {
                result.Message = objects["errors"][0]["error_text"].Value<string>();
                return result;
            }

            result.UserId = objects["results"]["user_id"].Value<string>();
            result.Token = objects["results"]["token"].Value<string>();

            return result;
        }

        /// <summary>
        /// Fetches one password by id, unlocked with the given passphrases. On success, only
        /// Password is set.
        /// </summary>
        public static PassPortalPasswordResult GetClientPassword(string url, string token, int passwordId, string encryptedPassphrase, string decryptedPassphrase)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "GetClientPassword called"));
            // Both passphrases are encoded here. The encrypted one goes out as phrase and the
            // decrypted one as passphrase.
            encryptedPassphrase = WebUtility.UrlEncode(encryptedPassphrase);
            decryptedPassphrase = WebUtility.UrlEncode(decryptedPassphrase);

            string path = string.Format("/api/password/view?token={0}&password_id={1}&phrase={2}&passphrase={3}",
                                        WebUtility.UrlEncode(token), passwordId, encryptedPassphrase, decryptedPassphrase);

            var request = (HttpWebRequest)WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            var objects = JObject.Parse(resultStr);

            var result = new PassPortalPasswordResult();

            result.Response = objects["status"].Value<bool>();

            // If something is wrong, we only need the message and the status.
            if (!result.Response)
            {
                result.Message = objects["errors"][0]["error_text"].Value<string>();
                return result;
            }

            result.Password = objects["results"]["password"].Value<string>();

            return result;
        }

        /// <summary>
        /// Lists the clients visible to the token. Each entry keeps only its id and name.
        /// </summary>
        public static PassPortalClientsResult GetClients(string url, string token, string userId)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "GetClients called"));
            string path = $"/api/client?token={WebUtility.UrlEncode(token)}";

            var request = (HttpWebRequest)WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            var objects = JObject.Parse(resultStr);

            var result = new PassPortalClientsResult();

            var clientsList = new List<PassPortalClient>();

            result.Response = objects["status"].Value<bool>();

            // If something is wrong, we only need the message and the status.
            if (!result.Response)
            {
                result.Message = objects["errors"][0]["error_text"].Value<string>();
                return result;
            }

            // results is a JSON object, so each item is a property and o.First is its value, the
            // client record holding id and name. An array of records here would fail on the
            // indexers.
            foreach (var o in objects["results"])
            {
                var id = o.First["id"].Value<int>();
                var name = o.First["name"].Value<string>();

                if (CanGetClient(url, token, userId, id))
                {
                    clientsList.Add(new PassPortalClient(id, name));
                }
            }

            result.Clients = clientsList.ToArray();

            return result;
        }

        /// <summary>
        /// Lists the passwords of one client in one folder and resolves each credential id to a
        /// type name. It makes two requests: the password list, then the credential types.
        /// </summary>
        public static PassPortalPasswordsResult GetClientsPasswords(string url, string token, int clientId, string clientName, int folderId)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "GetClientsPasswords called"));
            string path = $"/api/password?token={WebUtility.UrlEncode(token)}";

            var request = (HttpWebRequest)WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            var objects = JObject.Parse(resultStr);

            var result = new PassPortalPasswordsResult();

            var passwordsList = new List<PassPortalPassword>();

            result.Response = objects["status"].Value<bool>();

            // If something is wrong, we only need the message and the status.
            if (!result.Response)
            {
                result.Message = objects["errors"][0]["error_text"].Value<string>();
                return result;
            }

            // Make sure we have the lastest credentials types
            var credentials = GetCredentialTypes(url, token);

            // A credential-type failure turns the whole result into a failure even though the
            // password list itself loaded. A null credentials result, which happens when there is
            // no body stream, leaves Message null.
            if (credentials == null || !credentials.Response)
            {
                result.Response = false;
                result.Message = credentials?.Message;
                return result;
            }

            // Clearing before refilling means the lookup below sees only the types from this call.
            passPortalCredentials.Clear();
            passPortalCredentials.AddRange(credentials.Credentials);

            // Only records whose client_id equals clientId and whose folder_id equals folderId are
            // kept. For example, with clientId 5 and folderId 0, a record with client 5 and folder
            // 3 is skipped.
            foreach (var o in objects["results"])
            {
                bool isInsfolder = o.First["folder_id"].Value<int>() == folderId;

                var password_client_id = o.First["client_id"].Value<int>();

                if (password_client_id == clientId)
                {
                    if (isInsfolder)
                    {
                        var id = o.First["id"].Value<int>();
                        var client_id = o.First["client_id"].Value<int>();
                        var username = o.First["username"].Value<string>();
                        var description = o.First["description"].Value<string>();
                        var credential_id = o.First["credential_id"].Value<int>();

                        string credential = null;

                        // Find the credential that we just have the id, but not the name,
                        // so we look for the matching name and keep it.
                        foreach (var cred in passPortalCredentials)
                        {
                            // There is no break, so if several types share an id the last one
                            // wins. With no match, the credential name stays null.
                            if (cred.Id == credential_id)
                            {
                                credential = cred.Name;
                            }
                        }

                        // clientName comes from the caller, not from the response.
                        passwordsList.Add(new PassPortalPassword(id, username, description, client_id, clientName, credential));
                    }
                }
            }

            result.Passwords = passwordsList.ToArray();

            return result;
        }

        /// <summary>
        /// Lists credential types as id and name pairs. Records are read as property values of
        /// results, as in GetClients.
        /// </summary>
        public static PassPortalCredentialTypeResult GetCredentialTypes(string url, string token)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "GetCredentials called"));
            string path = $"/api/credential?token={WebUtility.UrlEncode(token)}";

            var request = (HttpWebRequest)WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            var objects = JObject.Parse(resultStr);

            var result = new PassPortalCredentialTypeResult();

            var credentialsList = new List<PassPortalCredential>();

            result.Response = objects["status"].Value<bool>();

            // If something is wrong, we only need the message and the status.
            if (!result.Response)
            {
                result.Message = objects["errors"][0]["error_text"].Value<string>();
                return result;
            }

            foreach (var o in objects["results"])
            {
                var id = o.First["id"].Value<int>();
                var name = o.First["name"].Value<string>();

                credentialsList.Add(new PassPortalCredential(id, name));
            }

            result.Credentials = credentialsList.ToArray();

            return result;
        }

        /// <summary>
        /// Lists all folders for the token, with their parent and owning client. The tree is built
        /// elsewhere from parent ids.
        /// </summary>
        public static PassPortalFoldersResult GetFolders(string url, string token)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "GetFolders called"));
            string path = $"/api/folder?token={WebUtility.UrlEncode(token)}";

            var request = (HttpWebRequest)WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            var objects = JObject.Parse(resultStr);

            var result = new PassPortalFoldersResult();

            var foldersList = new List<PassPortalFolder>();

            result.Response = objects["status"].Value<bool>();

            // If something is wrong, we only need the message and the status.
            if (!result.Response)
            {
                result.Message = objects["errors"][0]["error_text"].Value<string>();
                return result;
            }

            foreach (var o in objects["results"])
            {
                var id = o.First["id"].Value<int>();
                // A JSON null parent_id reads as a null string and maps to -1, marking a top-level
                // folder. Otherwise it is read as an int: parent_id null gives -1, and parent_id
                // 12 gives 12.
                var parent_id = o.First["parent_id"].Value<string>() != null ? o.First["parent_id"].Value<int>() : -1;
                var name = o.First["name"].Value<string>();
                var client_id = o.First["client_id"].Value<int>();

                foldersList.Add(new PassPortalFolder(id, parent_id, name, client_id));
            }

            result.Folders = foldersList.ToArray();

            return result;
        }

        /// <summary>
        /// Logs in with an email, password and passphrase, and returns the key, secret and
        /// passphrase from results. It returns null when the body stream is missing, the JSON does
        /// not parse, or the two-factor prompt is cancelled.
        /// </summary>
        public static PassPortalRequestUserResult RequestUser(string url, string username, string password, string passphrase)
        {
            LogManager.LogDebug(string.Format(DEBUG_LINE, "RequestUser called"));
            username = WebUtility.UrlEncode(username);
            password = WebUtility.UrlEncode(password);
            passphrase = WebUtility.UrlEncode(passphrase);

            var path = $"/api/request_user?email={username}&password={password}&passphrase={passphrase}";
            var request = (HttpWebRequest) WebRequest.Create(CombineWebPath(url, path));
            request.Method = "GET";

            string resultStr;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        LogManager.LogDebug(string.Format(DEBUG_LINE, "Stream is Null"));
                        return null;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        resultStr = reader.ReadToEnd();
                    }
                }
            }

            JObject firstObjects = null;
            // Unlike the other calls, a body that is not valid JSON is logged and returns null
            // instead of throwing.
            try
            {
                firstObjects = JObject.Parse(resultStr);
                if (firstObjects == null)
                {
                    LogManager.LogDebug(string.Format(DEBUG_LINE, "First call's response is null"));
                    return null;
                }
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e.Message);
                return null;
            }

            // The as cast gives null when results is missing or is not an object. That skips the
            // two-factor branch and goes straight to the status check.
            var firstResult = firstObjects["results"] as JObject;

            if (firstResult != null && firstResult["twofactor"].Value<bool>())
            {
                LogManager.LogDebug(string.Format(DEBUG_LINE, "TwoFactor value is true"));
                //Two Factor Stuffs
                var key = firstResult["key"].Value<string>();
                var twoFactorMethod = firstResult["method"].Value<string>();
                // The prompt shows the method name in PascalCase. An empty or null code from the
                // prompt ends the login with null.
                var codeTwoFactor = UIService.ShowPassPortalTwoFactorLogin(StringUtils.ToPascalCase(twoFactorMethod));

                if (string.IsNullOrEmpty(codeTwoFactor))
                {
                    return null;
                }

                // The key from the first reply ties this second request to the pending login.
                path = string.Format("/api/auth/twofactor?key={0}&code={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(codeTwoFactor));
                request = (HttpWebRequest) WebRequest.Create(CombineWebPath(url, path));
                request.Method = "GET";

                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream == null)
                        {
                            LogManager.LogDebug(string.Format(DEBUG_LINE, "2FA stream is Null"));
                            return null;
                        }
                        using (var reader = new StreamReader(stream))
                        {
                            resultStr = reader.ReadToEnd();
                        }
                    }
                }

                try
                {
                    // Overwriting firstObjects means that when this branch ran, status, errors and
                    // results below all come from the two-factor reply.
                    firstObjects = JObject.Parse(resultStr);
                    if (firstObjects == null)
                    {
                        LogManager.LogDebug(string.Format(DEBUG_LINE, "2FA call is null"));
                        return null;
                    }
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e.Message);
                    return null;
                }
            }

            var result = new PassPortalRequestUserResult();


            result.Response = firstObjects["status"].Value<bool>();

            if (!result.Response)
            {
                // When no errors node is present, a generic resource message is used instead.
                if (firstObjects["errors"] != null)
                {
                    result.Message = firstObjects["errors"][0]["error_text"].Value<string>();
                    LogManager.LogDebug(string.Format(DEBUG_LINE, "Error message: " + firstObjects["errors"][0]["error_text"].Value<string>()));
                }
                else
                {
                    result.Message = Properties.MsgResources.AnUnexpectedErrorOccured;
                }

                return result;
            }

            result.Passphrase = firstObjects["results"]["passphrase"].Value<string>();
            result.Key = firstObjects["results"]["key"].Value<string>();
            result.Secret = firstObjects["results"]["secret"].Value<string>();
            return result;
        }

        /// <summary>
        /// Removes leading slashes and backslashes one at a time by recursion. For example, "\/api"
        /// becomes "api", and a string of only slashes becomes empty.
        /// </summary>
        private static string StripStartSlash(string path)
        {
            if (path.StartsWith("/") || path.StartsWith("\\"))
            {
                return StripStartSlash(path.Substring(1));
            }
            return path;
        }
    }
}
