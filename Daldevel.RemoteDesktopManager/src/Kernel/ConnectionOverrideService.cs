using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The current user's overrides of entries: what they use instead of an entry's own
    /// credentials or private key. The data source keeps them as one text,
    /// ConnectionUserOverridesSaverString (the XML of the list of overrides).
    /// </summary>
    public static class ConnectionOverrideService
    {
        private static readonly object sync = new object();

        private static List<BaseConnectionOverride> overrides = new List<BaseConnectionOverride>();

        /// <summary>
        /// The current user's overrides as they are saved; setting it replaces them all (null or
        /// an unreadable text leaves none).
        /// </summary>
        public static string ConnectionUserOverridesSaverString
        {
            get
            {
                lock (sync)
                {
                    return overrides.Count == 0 ? null : SerializationManager.SaveObjectToString(overrides);
                }
            }

            set
            {
                var loaded = SerializationManager.LoadObjectFromString<List<BaseConnectionOverride>>(value);
                lock (sync)
                {
                    overrides = loaded ?? new List<BaseConnectionOverride>();
                }
            }
        }

        /// <summary>
        /// Applies the entry's override of the mode, when it has one: its credential link replaces
        /// the entry's, and the credentials it keeps (embedded or plain) replace the entry's own.
        /// With includeSessionOnly, the credentials kept for the current session only are
        /// applied after it.
        /// </summary>
        public static void ApplyOverride(Connection connection, OverrideMode mode = OverrideMode.Credential, bool includeSessionOnly = false)
        {
            if (connection == null)
            {
                return;
            }

            Apply(connection, GetConnectionOverride(connection, mode), mode);

            if (includeSessionOnly && mode != OverrideMode.InMemorySessionOnlyCredentials)
            {
                Apply(connection, GetConnectionOverride(connection, OverrideMode.InMemorySessionOnlyCredentials), OverrideMode.InMemorySessionOnlyCredentials);
            }
        }

        /// <summary>
        /// The current user's override of the entry for the mode; null when there is none or the
        /// entry's type does not allow overrides.
        /// </summary>
        public static BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode)
        {
            if (connection == null)
            {
                return null;
            }

            var descriptor = ConnectionTypeService.Find(connection);
            if (descriptor != null && !descriptor.SupportConnectionOverrides)
            {
                return null;
            }

            lock (sync)
            {
                return overrides.FirstOrDefault(o => o.ConnectionID == connection.ID && o.Mode == mode);
            }
        }

        private static void Apply(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode mode)
        {
            if (connectionOverride == null)
            {
                return;
            }

            if (mode == OverrideMode.PrivateKey)
            {
                var source = connectionOverride.CredentialsConnection?.Credentials ?? connectionOverride.Credentials;
                if (source != null)
                {
                    connection.Credentials.SetPrivateKey(source.ToPrivateKey());
                }

                return;
            }

            if (connectionOverride.CredentialsConnection != null)
            {
                connection.CredentialConnectionID = string.Empty;
                connection.Credentials = connectionOverride.CredentialsConnection.Credentials?.Clone() ?? new CredentialsConnection();
                return;
            }

            if (!string.IsNullOrEmpty(connectionOverride.CredentialConnectionID))
            {
                connection.CredentialConnectionID = connectionOverride.CredentialConnectionID;
                connection.CredentialConnectionGroup = connectionOverride.CredentialConnectionGroup;
                connection.CredentialDynamicDescription = connectionOverride.CredentialDynamicDescription;
                connection.CredentialDynamicValue = connectionOverride.CredentialDynamicValue;
                connection.PersonalConnectionID = connectionOverride.PersonalCredentialConnectionID;
                return;
            }

            connection.CredentialConnectionID = string.Empty;
            connection.HostUserName = connectionOverride.UserName;
            connection.HostDomain = connectionOverride.Domain;
            connection.HostPassword = connectionOverride.Password;
        }
    }
}
