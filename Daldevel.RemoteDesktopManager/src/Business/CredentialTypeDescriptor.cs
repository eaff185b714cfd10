/*
 * Describes the credential entry type, which cannot be opened itself but supports connection
 * overrides and exposes a connection string and a private key built from the connection's
 * Credentials. These accessors act only when the connection's type is Credential, and otherwise
 * return null or make no change. The custom-clipboard members look up the descriptor that
 * ConnectionTypeService gives for the connection and forward to it. They stop when no descriptor
 * is found, or when that descriptor is this same instance, which keeps them from calling
 * themselves endlessly.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialTypeDescriptor : ConnectionTypeDescriptor
    {
        public CredentialTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Credential, ConnectionType.Credential, Daldevel.RemoteDesktopManager.Managers.SvgNames.Credentials)
        {
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.Documents;
            this.SupportConnectionOverrides = true;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Any other connection type yields null, even if its Credentials data is filled in.
            if (connection.ConnectionType != ConnectionType.Credential)
            {
                return null;
            }

            return connection.Credentials.ToConnectionString();
        }

        public override void ExecuteCustomClipboard(Connection connection, int index)
        {
            // The target descriptor is resolved on each call from the connection itself, so it can
            // differ from one entry to the next.
            var go = Daldevel.RemoteDesktopManager.Kernel.ConnectionTypeService.GetDescriptor(connection);

            if (go == null)
            {
                return;
            }

            // Forwarding to this same instance would recurse without end, so the call stops here.
            if (go == this)
            {
                return;
            }

            go.ExecuteCustomClipboard(connection, index);
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.Credential)
            {
                return null;
            }

            return connection.Credentials.ToPrivateKey();
        }

        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }

            // Only Credential connections receive the new connection string; any other type is
            // left untouched, matching GetConnectionString.
            if (connection.ConnectionType != ConnectionType.Credential)
            {
                return;
            }

            connection.Credentials.SetConnectionString(connectionString);
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }

            // Same type guard as the connection-string members: private keys are written only on
            // Credential connections.
            if (connection.ConnectionType != ConnectionType.Credential)
            {
                return;
            }

            connection.Credentials.SetPrivateKey(dataPrivateKey);
        }

        public override string GetCustomClipboardSvgName(Connection connection, int index)
        {
            // Uses the same lookup and guards as ExecuteCustomClipboard, with null standing for no
            // icon.
            var go = Daldevel.RemoteDesktopManager.Kernel.ConnectionTypeService.GetDescriptor(connection);

            if (go == null)
            {
                return null;
            }

            if (go == this)
            {
                return null;
            }

            return go.GetCustomClipboardSvgName(connection, index);
        }

        public override string GetCustomClipboardText(Connection connection, int index)
        {
            // Forwards the text request in the same way; null is returned when no other descriptor
            // can answer it.
            var go = Daldevel.RemoteDesktopManager.Kernel.ConnectionTypeService.GetDescriptor(connection);

            if (go == null)
            {
                return null;
            }

            if (go == this)
            {
                return null;
            }

            return go.GetCustomClipboardText(connection, index);
        }
    }
}
