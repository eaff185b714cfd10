/*
 * Embeds a web page in a modal GTK dialog for a browser-based sign-in behind the
 * authentication-browser interfaces. Open only loads a URL. ShowDialog places the dialog over the
 * current modal window, registers it, blocks in Run and maps Accept to DialogResult.OK and
 * anything else to Cancel. After every finished load, and after a failed one too, OnNavigating
 * receives the web view's current URI. The caller can then inspect that URI and call Close to
 * accept.
 */
using System;
using System.Windows.Forms;
using Daldevel.Cloud.ApiWrapper;
using Daldevel.IdentityModel;
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Uri = System.Uri;

namespace Client.Views.Login
{
    public class LucidAuthenticationView : Gtk.Dialog, IDaldevelAuthenticationBrowser, IAuthenticationDialog
    {
        [Builder.Object] private readonly Gtk.Box vbox;

        public LucidAuthenticationView() : this(BuilderHelper.CreateBuilder("Views.Login.LucidAuthenticationView"))
        {
        }

        /// <summary>
        /// Autoconnect must fill vbox before the web view is packed. No JavaScript callback is
        /// given, since this view never reads page content.
        /// </summary>
        private LucidAuthenticationView(Gtk.Builder builder) : base(builder.GetRawOwnedObject("LucidAuthenticationWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            var webview = WebView.NewWebView();
            this.webView = new WebView(webview, WebView.webview_get_view(webview), this.ChangedHandler, this.FailedHandler, null);
            
            this.webView.SetCallback();
            this.webView.AcceptCookies();
            vbox.PackStart(this.webView, true, true, 0);
        }

        private readonly WebView webView;

        public event DaldevelAuthenticationBrowserClosingEventHandler OnClosing;
        public event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating;
        
        public string UserName { get; set; }
        public string Source { get; set; }
        
        public void Open(string url)
        {
            this.webView.Open(url);
        }

        public void AddDiagnostic(string log)
        {
        }

        public void Close()
        {
            this.Respond(ResponseType.Accept);
        }

        /// <summary>
        /// Open may be called before this to set the first page. The registration with UIManager is
        /// paired with the unregister after Run returns.
        /// </summary>
        public DialogResult ShowDialog()
        {
            this.TransientFor = UIManager.GetCurrentModalWindow();
            UIManager.RegisterModalWindow(this);
            this.ShowAll();
            var res = this.Run();
            UIManager.UnregisterModalWindow();
            // The dialog is destroyed before returning, so one view serves a single ShowDialog
            // call.
            this.Destroy();
            return (res == (int)ResponseType.Accept) ? DialogResult.OK : DialogResult.Cancel;
        }
        
        bool ChangedHandler(WebView.LoadChangedStruct evnt)
        {
            switch (evnt.evntType)
            {
                case WebView.LoadEvntType.WEBKIT_LOAD_FINISHED:
                    this.OnNavigating?.Invoke(this, new Uri(this.webView.GetUri()));
                    return true;
            }

            return true;
        }
        
        bool FailedHandler(WebView.LoadFailedStruct evnt)
        {
            // Unlike the event's own failed URI, this reports the web view's current URI.
            this.OnNavigating?.Invoke(this, new Uri(this.webView.GetUri()));
            return true;
        }
    }
}
