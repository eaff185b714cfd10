/*
 * Describes the inventory report entry type. It is listed under informations as a miscellaneous
 * type, opens only embedded and supports credentials. Host, user name and password map onto the
 * connection's InventoryReport sub-object. The parameter text is always empty.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class InventoryReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public InventoryReportConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_InventoryReport, Daldevel.RemoteDesktopManager.ConnectionType.InventoryReport, Daldevel.RemoteDesktopManager.Managers.SvgNames.InventoryReport)
        {
            // Built-in embedded display only; external opening, full screen and ping are turned
            // off.
            IsMisc = true;
            SupportExternal = false;
            SupportEmbedded = true;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Informations;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is built on each read.
                return new string[] { "INVENTORY", "REMOTE", "INFORMATION" };
            }
        }

        public override string GetHost(Connection connection)
        {
            // Reads the host directly; this descriptor has no host setter of its own.
            return connection.InventoryReport.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.InventoryReport.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            // Returns null when there is no connection; otherwise the stored user name is returned
            // as is.
            return connection.InventoryReport.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // No parameter text is shown for report entries.
            return string.Empty;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            // Stored as given, even when empty, and true is returned once a connection exists.
            connection.InventoryReport.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            // The value is stored unchanged; a null connection is ignored.
            connection.InventoryReport.UserName = userName;
        }
    }
}
