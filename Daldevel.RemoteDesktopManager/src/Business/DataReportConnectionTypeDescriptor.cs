/*
 * Describes the data report type, a miscellaneous private-cloud entry that runs only embedded,
 * supports connection strings, and is found by the search words SQL, QUERY and DATABASE. Host,
 * domain, user name and password are kept in the connection's DataReport settings, and the
 * connection string is converted to and from those same settings. Connection-string access is
 * limited to connections whose type is DataReport; any other type gets null or no change.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataReportConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_DataReport, ConnectionType.DataReport, Daldevel.RemoteDesktopManager.Managers.SvgNames.DataReport)
        {
            this.IsMisc = true;
            this.SupportExternal = false;
            this.SupportEmbedded = true;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.PrivateCloud;
            this.SupportConnectionOverrides = false;
            this.SupportConnectionString = true;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override string[] Keywords
        {
            get { return new string[] { "SQL", "QUERY", "DATABASE" }; }
        }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // This type check matters because the database descriptor uses the same DataReport
            // settings object and applies its own check for Database connections.
            if (connection.ConnectionType != ConnectionType.DataReport)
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
            // Always returns null, even after SetHostPassword has stored a value.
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

            // Only DataReport connections take the new connection string; for any other type the
            // call does nothing.
            if (connection.ConnectionType != ConnectionType.DataReport)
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

        /// <summary>
        /// Returns false only when no connection is given; otherwise the password is stored and
        /// true is returned.
        /// </summary>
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
