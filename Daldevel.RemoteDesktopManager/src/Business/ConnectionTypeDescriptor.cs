using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes one entry type (a ConnectionType value): what it supports and how its host,
    /// port, credentials, private key and connection string are read from and written to an
    /// entry. ConnectionTypeManager creates one instance of each concrete subclass.
    /// The defaults keep the host with its port in Connection.Url and the credentials in
    /// Connection.UserName, Domain and Password; types with a section of their own override
    /// the members that read them.
    /// </summary>
    public abstract class ConnectionTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor, ITypeDescriptor
    {
        private readonly List<InstallationPathInfo> installationPathInfoList = new List<InstallationPathInfo>();

        protected ConnectionTypeDescriptor(string name, ConnectionType connectionType, string svgName)
            : base(name, connectionType, null, null, svgName)
        {
        }

        public ConnectionCategory ConnectionCategory { get; protected set; } = ConnectionCategory.Other;

        public ConnectionType ConnectionType
        {
            get { return (ConnectionType)this.TypeValue; }
            protected set { this.TypeValue = value; }
        }

        /// <summary>
        /// The sub-types an entry of this type can take (e.g. the browsers of a web entry); empty
        /// when the type has none.
        /// </summary>
        public virtual string[] ConnectionSubTypeValues => new string[0];

        /// <summary>
        /// The operating system a new entry of this type is marked with; empty when none fits.
        /// </summary>
        public virtual string DefaultOS => string.Empty;

        /// <summary>
        /// The external applications this type starts, with where they are usually installed.
        /// </summary>
        public InstallationPathInfo[] InstallationPaths => this.installationPathInfoList.ToArray();

        /// <summary>
        /// Kept for existing entries, not offered for new ones.
        /// </summary>
        public bool IsDeprecated { get; protected set; }

        /// <summary>
        /// Listed among the general-purpose session types.
        /// </summary>
        public bool IsGeneral { get; protected set; }

        /// <summary>
        /// Listed among the miscellaneous types.
        /// </summary>
        public bool IsMisc { get; protected set; }

        /// <summary>
        /// Preset variants offered beside the type when a new entry is made.
        /// </summary>
        public virtual ConnectionSubTemplateDescriptor[] SubTemplateDescriptors => new ConnectionSubTemplateDescriptor[0];

        public bool SupportAfterDisconnectEvent { get; protected set; }

        public bool SupportBatchEdit { get; protected set; }

        /// <summary>
        /// Can be opened with the program's own client, without an external application.
        /// </summary>
        public bool SupportBuiltIn { get; protected set; }

        public bool SupportConnectionOverrides { get; protected set; } = true;

        public bool SupportConnectionString { get; protected set; }

        public bool SupportConsole { get; protected set; }

        public bool SupportCredentialRepository { get; protected set; } = true;

        public bool SupportCredentials { get; protected set; } = true;

        /// <summary>
        /// The names of the external applications that can open the type.
        /// </summary>
        public string[] SupportedApplications { get; protected set; } = new string[0];

        /// <summary>
        /// Can open in a tab of the main window.
        /// </summary>
        public bool SupportEmbedded { get; protected set; }

        /// <summary>
        /// Can open in an application window of its own.
        /// </summary>
        public bool SupportExternal { get; protected set; } = true;

        public bool SupportFullscreen { get; protected set; } = true;

        /// <summary>
        /// What the connection log records as the end of an embedded session.
        /// </summary>
        public ConnectionLogCloseMode SupportLogCloseEmbedded { get; protected set; } = ConnectionLogCloseMode.ConnectionClosed;

        /// <summary>
        /// What the connection log records as the end of an external session.
        /// </summary>
        public ConnectionLogCloseMode SupportLogCloseExternal { get; protected set; } = ConnectionLogCloseMode.ConnectionClosed;

        public bool SupportLogoff { get; protected set; }

        public bool SupportNetworkScan { get; protected set; }

        public bool SupportNoConsole { get; protected set; }

        public bool SupportNoCredentialLogon { get; protected set; }

        /// <summary>
        /// Can be opened at all; groups, credentials and the root cannot.
        /// </summary>
        public bool SupportOpen { get; protected set; } = true;

        public bool SupportParentHypervisorHost { get; protected set; }

        public bool SupportPing { get; protected set; } = true;

        /// <summary>
        /// Can run a VPN or tunnel before it opens.
        /// </summary>
        public bool SupportPreConnect { get; protected set; }

        public bool SupportPrivateKey { get; protected set; }

        public bool SupportReconnectEmbedded { get; protected set; }

        public bool SupportSessionRecording { get; protected set; }

        /// <summary>
        /// Subclasses register the external applications they start here, from their constructor
        /// and again from CultureChanged.
        /// </summary>
        protected List<InstallationPathInfo> InstallationPathInfoList => this.installationPathInfoList;

        public virtual bool CanOpen(Connection connection)
        {
            return this.SupportOpen;
        }

        /// <summary>
        /// Runs the clipboard action number index that GetCustomClipboardText names.
        /// </summary>
        public virtual void ExecuteCustomClipboard(Connection connection, int index)
        {
        }

        /// <summary>
        /// The entry as an XML element named after the type (NameID), with its host; subclasses
        /// add their own elements in ExportToXmlCustom.
        /// </summary>
        public virtual string ExportToXml(Connection connection)
        {
            var xml = new StringBuilder();
            var elementName = XmlConvert.EncodeName(this.NameID);
            xml.AppendLine("<" + elementName + ">");
            xml.AppendLine("<Host>" + SecurityElement.Escape(this.GetHost(connection) ?? string.Empty) + "</Host>");
            this.ExportToXmlCustom(connection, xml);
            xml.AppendLine("</" + elementName + ">");
            return xml.ToString();
        }

        /// <summary>
        /// The CSV column names; they match GetCsvValues position by position.
        /// </summary>
        public virtual string[] GetCsvColumns(Connection connection)
        {
            var columns = new List<string> { "Host", "Port", "CredentialUserName", "CredentialDomain", "CredentialPassword" };
            this.GetCsvColumnsCustom(connection, columns);
            return columns.ToArray();
        }

        /// <summary>
        /// The CSV values: host, port (empty when none), and the credentials when the type has
        /// them; the password only when allowPassword is set.
        /// </summary>
        public virtual string[] GetCsvValues(Connection connection, bool allowPassword)
        {
            var port = this.GetHostPort(connection);
            var values = new List<string>
            {
                this.GetHost(connection) ?? string.Empty,
                port > 0 ? port.ToString(CultureInfo.InvariantCulture) : string.Empty,
                this.SupportCredentials ? this.GetHostUserName(connection) ?? string.Empty : string.Empty,
                this.SupportCredentials ? this.GetHostDomain(connection) ?? string.Empty : string.Empty,
                this.SupportCredentials && allowPassword ? this.GetHostPassword(connection, false) ?? string.Empty : string.Empty
            };
            this.GetCsvValuesCustom(connection, values);
            return values.ToArray();
        }

        /// <summary>
        /// The text of the clipboard action number index of the entry; null when there is none.
        /// </summary>
        public virtual string GetCustomClipboardText(Connection connection, int index)
        {
            return null;
        }

        public virtual string GetCustomClipboardSvgName(Connection connection, int index)
        {
            return null;
        }

        /// <summary>
        /// The database connection string of the entry; null for types that keep none.
        /// </summary>
        public virtual DataConnectionString GetConnectionString(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// The port the type's protocol uses when the entry names none; 0 when it has no usual
        /// port.
        /// </summary>
        public virtual int GetDefaultPort(Connection connection)
        {
            return 0;
        }

        public virtual string GetHost(Connection connection)
        {
            return connection == null ? string.Empty : BusinessHelper.TrimPort(connection.Url);
        }

        public virtual string GetHostDomain(Connection connection)
        {
            return connection?.Domain ?? string.Empty;
        }

        /// <summary>
        /// The host as the user sees it in full; for most types the host with its port.
        /// </summary>
        public virtual string GetHostExtended(Connection connection)
        {
            return this.GetHostWithPort(connection);
        }

        /// <summary>
        /// Everything that names the host (e.g. a whole URL); for most types the host with its
        /// port.
        /// </summary>
        public virtual string GetHostFull(Connection connection)
        {
            return this.GetHostWithPort(connection);
        }

        /// <summary>
        /// The password kept in the entry. resolving is true when the caller wants the value
        /// that will be used to connect; types that keep the password elsewhere use it.
        /// </summary>
        public virtual string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection?.Password ?? string.Empty;
        }

        /// <summary>
        /// The port of the host; -1 when it names none, 0 for a null entry.
        /// </summary>
        public virtual int GetHostPort(Connection connection)
        {
            return connection == null ? 0 : BusinessHelper.ExtractPort(connection.Url, -1);
        }

        public virtual string GetHostUrl(Connection connection)
        {
            return this.GetUrl(connection);
        }

        public virtual string GetHostUrlMain(Connection connection)
        {
            return this.GetUrl(connection);
        }

        public virtual string GetHostUserName(Connection connection)
        {
            return connection?.UserName ?? string.Empty;
        }

        public virtual string GetHostWithPort(Connection connection)
        {
            return connection == null ? string.Empty : connection.Url ?? string.Empty;
        }

        /// <summary>
        /// The ids of the add-ons the entry needs and that are not installed; none by default.
        /// </summary>
        public virtual string[] GetMissingAddOnID(Connection connection)
        {
            return new string[0];
        }

        /// <summary>
        /// The sessions of this type open now in external clients; none by default. Types that
        /// start an external process list it with GetOpenedConnectionsFromProcess.
        /// </summary>
        public virtual OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        /// <summary>
        /// The text shown for what the entry connects to, e.g. in the entry list; the host with
        /// its port by default.
        /// </summary>
        public virtual string GetParameter(Connection connection)
        {
            return this.GetHostWithPort(connection);
        }

        /// <summary>
        /// The hypervisor host entry a virtual machine entry runs on; null by default.
        /// </summary>
        public virtual Connection GetParentHypervisorHost(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// The private key settings of the entry; null for types that use none.
        /// </summary>
        public virtual DataPrivateKey GetPrivateKey(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// The names of the ways the type opens, chosen per entry with Connection.SubMode; empty
        /// when the type opens one way only.
        /// </summary>
        public virtual string[] GetSubModes()
        {
            return new string[0];
        }

        /// <summary>
        /// The address a browser opens for the entry; empty for most types.
        /// </summary>
        public virtual string GetUrl(Connection connection)
        {
            return string.Empty;
        }

        /// <summary>
        /// Whether opening the entry will ask the user for credentials; false by default.
        /// </summary>
        public virtual bool HasPromptForCredentials(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Whether the descriptor stands for this type and sub-type; the sub-types are compared
        /// without case, and null matches empty. Types whose sub-types are variants of one
        /// another match on the type alone.
        /// </summary>
        public virtual bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return this.ConnectionType == connectionType
                && string.Equals(this.SubType ?? string.Empty, connectionSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override bool IsOfType(object connectionType, string connectionSubType)
        {
            return connectionType is ConnectionType type && this.IsOfType(type, connectionSubType);
        }

        /// <summary>
        /// Makes the private key ready before the entry opens (e.g. loads it from the entry it is
        /// taken from); nothing to do by default.
        /// </summary>
        public virtual void PreparePrivateKey(Connection connection)
        {
        }

        public virtual void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
        }

        /// <summary>
        /// Keeps the host; a port it carries is kept with it.
        /// </summary>
        public virtual void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Url = host;
        }

        public virtual void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.Domain = domain;
        }

        public virtual void SetHostFull(Connection connection, string host)
        {
            this.SetHostWithPort(connection, host);
        }

        /// <summary>
        /// Keeps the password; false when the type has nowhere to keep it.
        /// </summary>
        public virtual bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Password = password;
            return true;
        }

        /// <summary>
        /// Replaces the port and keeps the host; a port of 0 or less removes it.
        /// </summary>
        public virtual void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            this.SetHostWithPort(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(this.GetHostWithPort(connection)), port));
        }

        public virtual void SetHostUrl(Connection connection, string url)
        {
            this.SetHostFull(connection, url);
        }

        public virtual void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.UserName = userName;
        }

        public virtual void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Url = host;
        }

        public virtual void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
        }

        /// <summary>
        /// Whether the sub mode number subMode can open embedded; SupportEmbedded by default.
        /// </summary>
        public virtual bool SupportEmbeddedInSubMode(int subMode)
        {
            return this.SupportEmbedded;
        }

        public virtual bool SupportExternalInSubMode(int subMode)
        {
            return this.SupportExternal;
        }

        /// <summary>
        /// Subclasses add their own XML elements here.
        /// </summary>
        protected virtual void ExportToXmlCustom(Connection connection, StringBuilder xml)
        {
        }

        /// <summary>
        /// Subclasses add their own CSV columns here, in step with GetCsvValuesCustom.
        /// </summary>
        protected virtual void GetCsvColumnsCustom(Connection connection, List<string> columns)
        {
        }

        protected virtual void GetCsvValuesCustom(Connection connection, List<string> values)
        {
        }

        /// <summary>
        /// The running processes of external clients, found by process name, one opened session
        /// each, named after their window title (or the process name when the window has none).
        /// </summary>
        protected OpenedConnection[] GetOpenedConnectionsFromProcess(params string[] processNames)
        {
            var result = new List<OpenedConnection>();
            var processes = new List<Process>();
            foreach (var processName in processNames)
            {
                try
                {
                    processes.AddRange(Process.GetProcessesByName(processName));
                }
                catch (InvalidOperationException)
                {
                    // The process list cannot be read on this system.
                }
            }

            foreach (var process in processes)
            {
                using (process)
                {
                    try
                    {
                        var title = process.MainWindowTitle;
                        result.Add(new OpenedConnection
                        {
                            ConnectionType = this.ConnectionType,
                            Name = string.IsNullOrEmpty(title) ? process.ProcessName : title,
                            ProcessID = process.Id,
                            ProcessName = process.ProcessName
                        });
                    }
                    catch (InvalidOperationException)
                    {
                        // The process ended while it was read.
                    }
                }
            }

            return result.ToArray();
        }
    }
}
