/*
 * Hosts a web page in a modal GTK dialog for a sign-in flow driven through the IWebUI interface.
 * Open sets the page, shows the dialog and blocks in Run until Close responds Accept or the window
 * is dismissed. It then records Canceled, destroys the dialog and raises OnClosing. Each finished
 * load asks the web view for the page's outer HTML; the answer reaches JsReadyHandler and is kept
 * in lastHtml. When a load fails, OnNavigating gets the failed URI together with the most recently
 * captured HTML.
 */
using System;
using Client.Controls;
using Client.Helpers;
using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Uri = System.Uri;

namespace Client.Views.Login
{
    public class AzureAuthenticationView : Gtk.Dialog, IWebUI
    {
        [Builder.Object]
        private readonly Gtk.Box vbox;

        public AzureAuthenticationView() : this(BuilderHelper.CreateBuilder("Views.Login.AzureAuthenticationView"))
        {
        }

        /// <summary>
        /// Autoconnect fills vbox from the layout, so it must run before the web view is packed
        /// into it. The web view is built with the three handlers and packed to fill the dialog.
        /// </summary>
        private AzureAuthenticationView(Gtk.Builder builder) : base(builder.GetRawOwnedObject("AzureAuthenticationWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            var webview = WebView.NewWebView();

            this.webView = new WebView(webview, WebView.webview_get_view(webview), this.ChangedHandler, this.FailedHandler, this.JsReadyHandler);
            this.webView.SetCallback();
            this.webView.AcceptCookies();
            vbox.PackStart(this.webView, true, true, 0);
        }

        public event WebUIDelegate OnClosing;
        public event WebUINavigationDelegate OnNavigating;
        
        public bool Canceled { get; private set; }
        private readonly WebView webView;
        private string lastHtml;

        public void Close()
        {
            this.Respond(ResponseType.Accept);
        }
        

        public void Open(string url)
        {
            this.TransientFor = UIManager.GetCurrentModalWindow();
            UIManager.RegisterModalWindow(this);
            this.webView.Open(url);
            this.ShowAll();
            // Run blocks until some response arrives. Any response other than Accept, including
            // closing the window, makes Canceled true.
            var res = this.Run();
            this.Canceled = (res != (int) ResponseType.Accept);
            UIManager.UnregisterModalWindow();
            this.Destroy();
            // OnClosing is raised only after UnregisterModalWindow and Destroy have run.
            this.OnClosing?.Invoke(this);
        }
        
        bool ChangedHandler(WebView.LoadChangedStruct evnt)
        {
            switch (evnt.evntType)
            {
                case WebView.LoadEvntType.WEBKIT_LOAD_FINISHED:
                    // The script result is not returned here; it arrives later through
                    // JsReadyHandler. Other load stages fall through and just return true.
                    this.webView.EvaluateJavaScript("document.documentElement.outerHTML.toString()");
                    return true;
            }

            return true;
        }
        
        bool FailedHandler(WebView.LoadFailedStruct evnt)
        {
            // The HTML passed along is whatever JsReadyHandler stored last, which may be null if
            // no load finished first.
            this.OnNavigating?.Invoke(this, new Uri(evnt.failed_uri), this.lastHtml);
            return true;
        }

        void JsReadyHandler()
        {
            this.lastHtml = this.webView.GetJavaScriptRespond();
        }

    }
}
