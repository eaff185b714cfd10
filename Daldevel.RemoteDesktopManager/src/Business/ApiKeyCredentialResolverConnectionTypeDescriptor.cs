/*
 * Describes the API key credential type: it builds the resolver for such credentials, adds one
 * custom clipboard action that copies the API key, and renders the API ID, key and URL as HTML
 * rows. The three clipboard methods treat index 0 as the only custom action.
 * GetCustomClipboardText and GetCustomClipboardSvgName supply its menu text and icon, while
 * ExecuteCustomClipboard performs it.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ApiKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialApiKeyResolver(credentialsConnection);
        }

        public override void ExecuteCustomClipboard(Connection connection, int index)
        {
            // Only index 0 exists; any other index does nothing.
            if (index != 0)
                return;

            // Copies first, then records the copy on the entry, then shows a tray tooltip naming
            // the API key field.
            ClipboardService.Copy(connection.Credentials.APIKey);
            DataEntryConnectionTypeService.TouchCopyCustomData(connection, UIResources.lblApiKey);
            TrayNotifierService.ShowStatusToolTip(MsgResources.ClipboardNotification, string.Format(MsgResources.CustomDataCopiedInTheClipboard, UIResources.lblApiKey), ImageResources.GetSvgLargeImage(SvgNames.CopyApiKey));
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            StringBuilder div = new StringBuilder();

            HtmlExportService.WriteRow("APIID", UIResources.lblApiID, connection.Credentials.APIID, div);
            // The key goes through the password row writer, so the export parameters decide how it
            // is shown; the last argument allows reveal.
            HtmlExportService.WriteRowPassword("APIKey", UIResources.lblApiKey, connection.Credentials.APIKey, parameters, div, true);
            HtmlExportService.WriteRowHref("APIUrl", UIResources.lblUrl, connection.Credentials.APIUrl, div);

            return div.ToString();
        }

        public override string GetCustomClipboardSvgName(Connection connection, int index)
        {
            // Returns null for every index other than 0, matching ExecuteCustomClipboard.
            if (index != 0)
                return null;

            return SvgNames.CopyApiKey;
        }

        public override string GetCustomClipboardText(Connection connection, int index)
        {
            if (index != 0)
                return null;

            return UIResources.mnuClipboardApiKey;
        }

        public ApiKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_ApiKey, CredentialResolverConnectionType.ApiKey, SvgNames.ApiKey)
        {
        }
    }
}
