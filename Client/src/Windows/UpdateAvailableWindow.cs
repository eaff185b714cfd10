/*
 * Tells the user a newer version exists and shows its release history in a web view inside an
 * expander. Skip stores the offered version in the options as the one to skip and saves them.
 * Visit Website opens the download page for the free or the paid edition. Both buttons hide the
 * dialog without sending a response.
 */
using System;

using Gdk;
using Gtk;
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class UpdateAvailableWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Expander historyExpander = null;

        private System.Version version;
        private WebView webView;

        public UpdateAvailableWindow(System.Version version, string versionHistoryUrl) : this(version, versionHistoryUrl, BuilderHelper.CreateBuilder("Windows.UpdateAvailableWindow"))
        {
        }

        private UpdateAvailableWindow(System.Version version, string versionHistoryUrl, Builder builder) : base(builder.GetRawOwnedObject("UpdateAvailableWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.version = version;

            // The WebView wrapper is built from a native handle and its view widget, and it starts
            // loading the page right away, before the expander is opened.
            var cw = WebView.NewWebView();
            webView = new WebView(cw, WebView.webview_get_view(cw));
            webView.Open(versionHistoryUrl);
            webView.HeightRequest = 400;
            this.historyExpander.Add(webView);
            this.historyExpander.ShowAll();
        }

        private void OnSkip(object sender, EventArgs args)
        {
            // Stored as the version's string form; for example, a Version of 1.2.3 is stored as
            // "1.2.3".
            OptionManager.Options.CheckForUpdateVersionToSkip = this.version.ToString();
            OptionManager.SaveOptions(false);
            this.Hide();
        }

        private void OnVisitWebsite(object sender, EventArgs args)
        {
            bool isFree = RegistrationManager.IsFreeEdition;

            TrackingManager.OpenUrl(isFree ? ApplicationManager.Descriptor.WebSiteDownloadFree : ApplicationManager.Descriptor.WebSiteDownload);

            this.Hide();
        }
    }
}
