using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a PuTTY entry: the host, port and credentials it opens, or, with UseSession,
    /// a session saved in PuTTY (SessionName) with the host, port and credentials that go with it;
    /// the private key; and the commands typed once the session is open.
    /// </summary>
    [Serializable]
    public class PuttyConnection : BasePrivateKeyConnection
    {
        private string cachedSessionHost;

        private string sessionName;

        /// <summary>
        /// The host of the saved session SessionName, read from PuTTY's saved sessions the first
        /// time it is asked for; empty when the session is not found.
        /// </summary>
        [XmlIgnore]
        public string CachedSessionHost
        {
            get
            {
                if (this.cachedSessionHost == null)
                {
                    this.cachedSessionHost = ReadSavedSessionHost(this.SessionName);
                }

                return this.cachedSessionHost;
            }
            set
            {
                this.cachedSessionHost = value;
            }
        }

        public string Domain { get; set; }

        public string Host { get; set; }

        public string LoginName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The port of the host; 0 for the protocol's usual one.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The domain of the account that signs in to the proxy the session goes through.
        /// </summary>
        public string ProxyDomain { get; set; }

        public string ProxyPassword { get; set; }

        public string ProxyUserName { get; set; }

        /// <summary>
        /// The commands typed in the session once it is open, one a line.
        /// </summary>
        public string[] Scripting { get; set; }

        /// <summary>
        /// The pause, in milliseconds, after each command.
        /// </summary>
        public int ScriptingDelay { get; set; }

        /// <summary>
        /// Whether Enter is pressed after each command.
        /// </summary>
        public bool ScriptingEnterAfterCommand { get; set; }

        /// <summary>
        /// The host that replaces the one of the saved session; empty to keep the session's own.
        /// </summary>
        public string SessionHost { get; set; }

        public string SessionLoginName { get; set; }

        /// <summary>
        /// The name of the session saved in PuTTY.
        /// </summary>
        public string SessionName
        {
            get
            {
                return this.sessionName;
            }
            set
            {
                if (!string.Equals(this.sessionName, value, StringComparison.Ordinal))
                {
                    this.sessionName = value;
                    this.cachedSessionHost = null;
                }
            }
        }

        public string SessionPassword { get; set; }

        public int SessionPort { get; set; }

        /// <summary>
        /// Opens the saved session SessionName rather than Host.
        /// </summary>
        public bool UseSession { get; set; }

        public PuttyConnection Clone()
        {
            var clone = (PuttyConnection)this.MemberwiseClone();
            clone.Scripting = (string[])this.Scripting?.Clone();
            return clone;
        }

        /// <summary>
        /// The HostName of a session that PuTTY saved in ~/.putty/sessions: one file per session,
        /// named after it with every character other than letters, digits and + - . @ _ written as
        /// %XX, holding key=value lines.
        /// </summary>
        private static string ReadSavedSessionHost(string sessionName)
        {
            if (string.IsNullOrEmpty(sessionName))
            {
                return string.Empty;
            }

            var fileName = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(sessionName))
            {
                var c = (char)b;
                if (c == '+' || c == '-' || c == '.' || c == '@' || c == '_' || (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
                {
                    fileName.Append(c);
                }
                else
                {
                    fileName.Append('%').Append(b.ToString("X2"));
                }
            }

            var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(home, ".putty", "sessions", fileName.ToString());
            try
            {
                if (!File.Exists(path))
                {
                    return string.Empty;
                }

                foreach (var line in File.ReadAllLines(path))
                {
                    if (line.StartsWith("HostName=", StringComparison.Ordinal))
                    {
                        return line.Substring("HostName=".Length);
                    }
                }
            }
            catch (IOException)
            {
                // The saved session cannot be read; it names no host then.
            }
            catch (UnauthorizedAccessException)
            {
                // Likewise.
            }

            return string.Empty;
        }
    }
}
