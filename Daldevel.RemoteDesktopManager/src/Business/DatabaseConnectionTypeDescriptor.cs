/*
 * Describes the database connection type, a private-cloud entry that runs embedded, supports
 * connection strings and is found by a set of database search words. It keeps host, domain, user
 * name, password and connection string in the connection's DataReport settings, the same object
 * the data report descriptor uses. Its connection-string accessors accept only Database
 * connections, so the two descriptors share one storage layout while each handles only its own
 * type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DatabaseConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DatabaseConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Database, ConnectionType.Database, Daldevel.RemoteDesktopManager.Managers.SvgNames.Database)
        {
            this.SupportExternal = false;
            this.SupportEmbedded = true;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.PrivateCloud;
            this.SupportConnectionOverrides = false;
            this.SupportConnectionString = true;
        }

        public override string[] Keywords
        {
            get { return new string[] { "SQL", "QUERY", "SQLServer", "ORACLE", "ACCESS", "ODBC", "OLEBD" }; }
        }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Only Database connections yield a connection string: a DataReport connection passed
            // here returns null even though it holds the same settings object.
            if (connection.ConnectionType != ConnectionType.Database)
            {
                return null;
            }

            return connection.DataReport.ToDataConnectionString();
        }

        public override string GetHost(Connection connection)
        {
            return connection.DataReport.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.DataReport.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // Always returns null; a password written by SetHostPassword is not read back through
            // this member.
            return null; 
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.DataReport.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }

            // Any other connection type is left unchanged, matching the check in
            // GetConnectionString.
            if (connection.ConnectionType != ConnectionType.Database)
            {
                return;
            }

            connection.DataReport.SetConnectionString(connectionString);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataReport.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            connection.DataReport.Password = password;

            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataReport.UserName = userName;
        }
    }
}
