/*
 * Describes WebDAV entries by mapping host, port, user name and password onto the entry's WebDav
 * settings object. Credential reads return null for anonymous entries. Credential writes clear the
 * Anonymous flag whenever a non-empty value is stored. Private key support has two parts.
 * PreparePrivateKey resolves a key referenced from the shared, private or personal vault and
 * copies its type, data, file name and pass phrase settings into the WebDav settings.
 * GetPrivateKey and SetPrivateKey convert between those settings and a DataPrivateKey, and only
 * for WebDAV entries.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Windows.Forms;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes WebDAV entries, whose private key can come from a vault entry or the personal
    /// vault instead of inline data.
    /// </summary>
    public class WebDavConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        
        public WebDavConnectionTypeDescriptor()
            : base(
                BusinessResources.ConnectionType_WebDav,
                global::Daldevel.RemoteDesktopManager.ConnectionType.WebDav,
                SvgNames.WebDav)
        {
            // Only the private-key capability is set here, so the other capabilities keep whatever
            // the base descriptor defaults to.
            base.SupportPrivateKey = true;
            
        }
        public override string GetHost(Connection connection)
        {
            // The host is returned as stored, with no port attached. GetHostPort reads the port
            // separately.
            return connection.WebDav.Host;
        }
        /// <summary>
        /// Anonymous entries report no credentials even when a user name or password is stored.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null || connection.WebDav.Anonymous)
                return null;

            return connection.WebDav.Password;
        }
        public override int GetHostPort(Connection connection)
        {
            // -1 stands for "no entry" and is distinct from any stored port value.
            if (connection == null)
                return -1;

            return connection.WebDav.Port;
        }
        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.WebDav.Anonymous)
                return null;

            return connection.WebDav.UserName;
        }
        public override string GetParameter(Connection connection)
        {
            return connection.WebDav.Host;
        }
        /// <summary>
        /// Only WebDAV entries yield a key, so a mismatched entry passed here gives null.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != global::Daldevel.RemoteDesktopManager.ConnectionType.WebDav)
                return null;

            return connection.WebDav.ToPrivateKey();
        }
        /// <summary>
        /// Copies the referenced key into this entry's own WebDAV settings before use, replacing
        /// the vault reference type with the source's key type.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            Connection privateKeyConnection = null;

            // Both vault lookups use PrivateKeyConnectionID. The key type decides which service is
            // searched, and any other type leaves privateKeyConnection null.
            if (connection.WebDav.PrivateKeyType == PrivateKeyType.FromSharedVault)
                privateKeyConnection = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            if (connection.WebDav.PrivateKeyType == PrivateKeyType.FromPrivateVault)
                privateKeyConnection = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);

            // If a shared or private lookup finds nothing, control falls to the personal-vault
            // check. That check cannot match those types, so the settings stay unchanged.
            if (privateKeyConnection != null)
            {
                // The override is applied to a copy so the stored key entry is not changed.
                Connection privateKeyFetched = privateKeyConnection.Copy();
                ConnectionOverrideService.ApplyOverride(privateKeyFetched, OverrideMode.ReadOnly, true);

                // From here on, PrivateKeyType holds the fetched entry's own key type in place of
                // the vault reference, so the copied data is what GetPrivateKey later converts.
                connection.WebDav.PrivateKeyType = privateKeyFetched.Credentials.PrivateKeyType;
                connection.WebDav.PrivateKeyData = privateKeyFetched.Credentials.PrivateKeyData;
                connection.WebDav.PrivateKeyFileName = privateKeyFetched.Credentials.PrivateKeyFileName;
                connection.WebDav.PrivateKeyPassPhrase = privateKeyFetched.Credentials.PrivateKeyPassPhrase;
                connection.WebDav.PrivateKeyPromptForPassPhrase = privateKeyFetched.Credentials.PrivateKeyPromptForPassPhrase;

                // Override user name and password only replace the SSH values when non-empty.
                if (!String.IsNullOrEmpty(privateKeyFetched.Credentials.PrivateKeyOverrideUsername))
                    connection.WebDav.SshUserName = privateKeyFetched.Credentials.PrivateKeyOverrideUsername;
                if (!String.IsNullOrEmpty(privateKeyFetched.Credentials.PrivateKeyOverridePassword))
                    connection.WebDav.SshPassword = privateKeyFetched.Credentials.PrivateKeyOverridePassword;
            }
            else if (connection.WebDav.PrivateKeyType == PrivateKeyType.FromPersonalVault)
            {
                // The personal key entry comes from TemplateService on each call. It is copied
                // field by field like a vault entry, but without the override step.
                Connection myPersonalPrivateKey = TemplateService.CreateMyPersonalPrivateKey(false);

                connection.WebDav.PrivateKeyType = myPersonalPrivateKey.Credentials.PrivateKeyType;
                connection.WebDav.PrivateKeyData = myPersonalPrivateKey.Credentials.PrivateKeyData;
                connection.WebDav.PrivateKeyFileName = myPersonalPrivateKey.Credentials.PrivateKeyFileName;
                connection.WebDav.PrivateKeyPassPhrase = myPersonalPrivateKey.Credentials.PrivateKeyPassPhrase;
                connection.WebDav.PrivateKeyPromptForPassPhrase= myPersonalPrivateKey.Credentials.PrivateKeyPromptForPassPhrase;

                if (!String.IsNullOrEmpty(myPersonalPrivateKey.Credentials.PrivateKeyOverrideUsername))
                    connection.WebDav.SshUserName = myPersonalPrivateKey.Credentials.PrivateKeyOverrideUsername;
                if (!String.IsNullOrEmpty(myPersonalPrivateKey.Credentials.PrivateKeyOverridePassword))
                    connection.WebDav.SshPassword = myPersonalPrivateKey.Credentials.PrivateKeyOverridePassword;
            }
        }
        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            connection.WebDav.Host = host;
        }
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.WebDav.Password = password;
            // Storing a non-empty password or user name turns anonymous access off; clearing one
            // never turns it back on.
            if (!String.IsNullOrEmpty(password))
            {
                connection.WebDav.Anonymous = false;
            }

            // Success is reported whenever an entry is given, and a null entry gives false.
            return true;
        }
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            // The port is stored as given, with no range check.
            connection.WebDav.Port = port;
        }
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
                return;

            connection.WebDav.UserName = userName;
            // This follows the same rule as SetHostPassword: a non-empty user name turns anonymous
            // access off, and an empty one leaves the flag as it was.
            if (!String.IsNullOrEmpty(userName))
            {
                connection.WebDav.Anonymous = false;
            }
        }
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
                return;

            // Entries of another type are left untouched, which mirrors the type check in
            // GetPrivateKey.
            if (connection.ConnectionType != global::Daldevel.RemoteDesktopManager.ConnectionType.WebDav)
                return;

            connection.WebDav.SetPrivateKey(dataPrivateKey);
        }

    }
}
