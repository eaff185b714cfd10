using System;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How entries of one type open and how they are written to an HTML export. Each type
    /// descriptor has one; ConnectionTypeManager pairs them by name (RDPConnectionTypeDescriptor
    /// with RDPConnectionConnectorDescriptor, RootTypeDescriptor with RootConnectorDescriptor, ...)
    /// and gives a plain ConnectionConnectorDescriptor to a type that has no connector class.
    /// </summary>
    public partial class ConnectionConnectorDescriptor : IConnectionConnectorDescriptor
    {
        /// <summary>
        /// The type descriptor of the entries this connector opens; set by ConnectionTypeManager.
        /// </summary>
        public ConnectionTypeDescriptor Descriptor { get; internal set; }

        /// <summary>
        /// The CSS class of the type's block in an HTML export: the type followed by its sub-type.
        /// </summary>
        public string HtmlStyleName => this.Descriptor == null ? string.Empty : this.Descriptor.ConnectionType.ToString() + this.Descriptor.SubType;

        /// <summary>
        /// Called once the connection is open; nothing to do by default.
        /// </summary>
        public virtual void AfterConnect(Connection connection)
        {
        }

        /// <summary>
        /// Called when the connection has ended; nothing to do by default.
        /// </summary>
        public virtual void AfterClose(ConnectionResult connectionResult)
        {
        }

        /// <summary>
        /// Makes the connector that opens the entry, through the connector factory the client
        /// registered in ConnectionTypeManager.ConnectorFactory.
        /// </summary>
        public BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var connectorFactory = ConnectionTypeManager.ConnectorFactory;
            if (connectorFactory == null)
            {
                throw new InvalidOperationException("No connector factory is registered.");
            }

            return this.CreateConnector(connectorFactory, connection, openConnectionMode);
        }

        /// <summary>
        /// The type's block of an HTML export: the host, the user name and domain when the type
        /// has credentials (and the password when the export includes passwords), then the rows
        /// of ExportToHtmlCustom. Empty without export parameters.
        /// </summary>
        public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null || connection == null)
            {
                return string.Empty;
            }

            var div = new StringBuilder();
            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, div);
            HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), div);

            if (this.Descriptor != null && this.Descriptor.SupportCredentials)
            {
                HtmlExportService.WriteRow("UserName", UIResources.lblUserName, ConnectionTypeService.GetHostUserName(connection, false), div);
                HtmlExportService.WriteRow("Domain", UIResources.lblDomain, ConnectionTypeService.GetHostDomain(connection, false), div);

                var password = ConnectionTypeService.GetHostPassword(connection, false);
                if (parameters.IncludeConnectionPassword && !string.IsNullOrEmpty(password))
                {
                    HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, password, parameters, div);
                }
            }

            this.ExportToHtmlCustom(connection, parameters, div);
            HtmlExportService.WriteItemContentEnd(div);
            return div.ToString();
        }

        /// <summary>
        /// Chooses embedded or external hosting: a type that supports only one of them uses it;
        /// otherwise the Embedded mode opens embedded, the External, ForceExternal and NewTab modes
        /// open external, and any other mode follows the entry's OpenEmbedded setting. The sub
        /// mode of the entry must allow embedding.
        /// </summary>
        protected virtual BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var descriptor = this.Descriptor;
            bool embedded;

            if (!descriptor.SupportEmbeddedInSubMode(connection.SubMode))
            {
                embedded = false;
            }
            else if (!descriptor.SupportExternalInSubMode(connection.SubMode))
            {
                embedded = true;
            }
            else if (openConnectionMode == OpenConnectionMode.Embedded)
            {
                embedded = true;
            }
            else if (openConnectionMode == OpenConnectionMode.External || openConnectionMode == OpenConnectionMode.ForceExternal || openConnectionMode == OpenConnectionMode.NewTab)
            {
                embedded = false;
            }
            else
            {
                embedded = connection.OpenEmbedded;
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(descriptor, embedded);
        }

        /// <summary>
        /// Subclasses add their own rows here; they go last in the type's block.
        /// </summary>
        protected virtual void ExportToHtmlCustom(Connection connection, HtmlExportParameters parameters, StringBuilder div)
        {
        }
    }
}
