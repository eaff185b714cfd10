/*
 * Builds the HTML export for web browser entries and picks the connector, embedded or not. The
 * export writes the URL, host and alternate hosts, then the user name, domain and password when
 * the type supports credentials and credential info is found. It then writes the equivalent URLs
 * and any subclass rows through ExportToHtmlCustom, all inside one item block.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebBrowserConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // Without export parameters nothing is written and an empty string is returned.
            if (parameters == null)
                return string.Empty;

            StringBuilder div = new StringBuilder();

            HtmlExportService.WriteItemContentStart(this.HtmlStyleName, div);

            HtmlExportService.WriteRowHref("URL", UIResources.lblUrl, connection.WebBrowserUrl, div);
            HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), div);
            HtmlExportService.WriteRowTags("AlternateHost", UIResources.lblHost, connection.AlternateHostList, div);   

            if (this.Descriptor.SupportCredentials)
            {
                // The credential lookup uses the export mode from the parameters; a null result
                // skips all three credential rows.
                CredentialInfo credentialInfo = this.GetCredentialInfo(connection, parameters.Mode);
                if (credentialInfo != null)
                {
                    HtmlExportService.WriteRow("UserName", UIResources.lblUserName, credentialInfo.UserName, div);
                    HtmlExportService.WriteRow("Domain", UIResources.lblDomain, credentialInfo.Domain, div);

                    // Reveal is allowed only when revealing is not disabled globally and the
                    // security check for this entry passes.
                    bool allowReveal = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false);
                    HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, credentialInfo.Password, parameters, div, allowReveal);
                }
            }


            HtmlExportService.WriteRowDescription("EquivalentsUrls", UIResources.lblEquivalentURLs, DataEntryConnection.GetEquivalentUrlDescription(connection.Web.EquivalentUrlItems), div);
            // Runs before the closing call so that custom rows land inside the item block.
            this.ExportToHtmlCustom(connection, parameters, div);

            HtmlExportService.WriteItemContentEnd(div);

            return div.ToString();
        }

        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool startEmbedded = false;

            // New-tab mode forces external start; other modes embed when the entry or the mode
            // asks for it.
            if (openConnectionMode != OpenConnectionMode.NewTab)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    startEmbedded = true;
                }
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, startEmbedded);
        }
    }
}
