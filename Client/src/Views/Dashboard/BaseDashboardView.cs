/*
 * Base for dashboard panels that wrap a native GTK box and host an embedded web view showing an
 * HTML overview of one connection. Subclasses set DashboardName and AllowedActions and override
 * SetControlState. LoadConnectionOverview renders the connection through the HTML export, using
 * the user's dashboard layout and theme options, and expands variables before loading the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Client.Controls;
using Client.Enums;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Dashboard
{
    public class BaseDashboardView : Box
    {
        protected readonly WebView webView;
        public string DashboardName { get; protected set; }
        protected List<DashboardActionType> AllowedActions { get; set; }

        /// <summary>
        /// Creates the native web view and wraps both its handle and its GTK view; each subclass
        /// decides where, if anywhere, that view is placed.
        /// </summary>
        protected BaseDashboardView (IntPtr handle) : base(handle)
        {
            var webViewHandle = WebView.NewWebView();
            webView = new WebView(webViewHandle, WebView.webview_get_view(webViewHandle));
        }
        
        public virtual void SetControlState(Connection connection){}
        
        public void LoadConnectionOverview(Connection connection)
        {
            // A null connection blanks the page instead of leaving the previous overview visible.
            if (connection == null)
            {
                webView.Open("about:blank");
                return;
            }
            HtmlExportMode exportMode = HtmlExportMode.Vertical;
            if (OptionManager.Options.UseClassicDashboardOverview)
            {
                exportMode = HtmlExportMode.Classic;
            }
            HtmlExportAppearance exportAppearance = HtmlExportAppearance.Auto;
            
            if (OptionManager.Options.LinuxTheme == LinuxUITheme.Dark)
            {
                exportAppearance = HtmlExportAppearance.Dark;
            }
            
            var parameters = new HtmlExportParameters
            {
                Mode = exportMode,
                ShowState = true,
                Appearance = exportAppearance
            };
            
            var html = HtmlExportManager.Export(new List<Connection> {connection}, connection.NameExpanded, parameters);
            
            // The HTML is exported from the original connection, while variables are expanded
            // against this clone with AllowPasswordVariable turned off.
            connection = connection.Clone(false, true);
            connection.AllowPasswordVariable = false;
            
            // Expansion is skipped only when all three conditions hold: the connection is Text,
            // one of its data entry types is PolpassManager, and its secure note type is Ssh.
            if ((connection.ConnectionType != ConnectionType.Text) ||
                (connection.DataEntry.ConnectionTypes.All(info => info.DataEntryConnectionType != DataEntryConnectionType.PolpassManager) ||
                 connection.DataEntry.SecureNoteType != SecureNoteType.Ssh))
            {
                html = VariableManager.ReplaceVariables(html, connection, 0, true);
            }
            webView.LoadHtml(html);
        }
    }
}
