using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Business.Services
{
    /// <summary>
    /// Reads a Passwordstate server for a credential (PasswordstateWebUrl): its password lists,
    /// the passwords of a list and one password record. In the V4_x API mode each call goes to
    /// /api/ with the credential's API key; in WindowsAuthentication mode to /winapi/ as the
    /// current user. The list and the password are asked for while the credential names none
    /// (IDs below 1), and the password each time when PromptForCredential is set.
    /// </summary>
    public class PasswordstateReader : IDisposable
    {
        private readonly CredentialsConnection credential;

        public PasswordstateReader(CredentialsConnection credential)
        {
            this.credential = credential;
            if (credential.PromptForCredential)
            {
                credential.PasswordstatePasswordID = -1;
            }
        }

        public bool PromptForPassword => this.credential.PasswordstatePasswordID <= 0;

        public bool PromptForPasswordList => this.credential.PasswordstatePasswordListID <= 0;

        public void Dispose()
        {
        }

        /// <summary>
        /// The record of the credential's password; null when the server does not give it.
        /// </summary>
        public Password GetPassword()
        {
            try
            {
                var array = this.Get("passwords/" + this.credential.PasswordstatePasswordID);
                var record = array.FirstOrDefault() as JObject;
                return record == null ? null : ToPassword(record);
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                return null;
            }
        }

        /// <summary>
        /// The password lists the key (or user) may read: ID and name.
        /// </summary>
        public KeyValuePair<int, string>[] GetPasswordLists()
        {
            return this.Get("passwordlists").OfType<JObject>()
                .Select(list => new KeyValuePair<int, string>(list.Value<int>("PasswordListID"), list.Value<string>("PasswordList")))
                .ToArray();
        }

        /// <summary>
        /// The records of the credential's password list.
        /// </summary>
        public Password[] GetPasswords()
        {
            return this.Get("passwords/" + this.credential.PasswordstatePasswordListID + "?QueryAll").OfType<JObject>().Select(ToPassword).ToArray();
        }

        private static Password ToPassword(JObject record)
        {
            return new Password
            {
                PasswordID = record.Value<int?>("PasswordID") ?? 0,
                PasswordListID = record.Value<int?>("PasswordListID") ?? 0,
                Title = record.Value<string>("Title"),
                Username = record.Value<string>("UserName"),
                GenericField1 = record.Value<string>("GenericField1"),
                SecurePassword = (record.Value<string>("Password") ?? string.Empty).ToSecureString()
            };
        }

        private JArray Get(string path)
        {
            var windows = this.credential.PasswordstateAPIMode == PasswordStateApiMode.WindowsAuthentication;
            var url = PassPortalHelper.CombineWebPath(this.credential.PasswordstateWebUrl, (windows ? "winapi/" : "api/") + path);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            if (windows)
            {
                request.UseDefaultCredentials = true;
            }
            else
            {
                request.Headers["APIKey"] = this.credential.PasswordstateAPIKey;
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                var token = JToken.Parse(text);
                return token as JArray ?? new JArray(token);
            }
        }
    }
}
