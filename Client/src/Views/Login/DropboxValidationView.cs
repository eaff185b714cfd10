/*
 * Runs the Dropbox OAuth2 token flow in an embedded web view. The constructor builds an authorize
 * URI carrying a random state value and opens it at once. Every finished or failed load passes the
 * web view's URL to HandleUrl. When that URL starts with the fixed redirect address and its
 * fragment carries the same state, the access token goes into Token and the dialog responds
 * Accept. Pages elsewhere, fragments that fail to parse and mismatched states are ignored, so the
 * dialog stays open.
 */
using Client.Controls;
using Client.Helpers;
using Client.Resources;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Utils;
using Dropbox.Api;
using Gtk;
using System;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Uri = System.Uri;

namespace Client.Views.Login
{
    public class DropboxValidationView : BaseModalDialog
    {
        /// <summary>
        /// The token is read from the redirected URL itself, so it is also picked up when loading
        /// this address fails, through FailedHandler.
        /// </summary>
        private const string RedirectUri = "https://localhost/authorize";
        
        [Builder.Object] private readonly Gtk.Box vbox;

        public string Token { get; set; }

        public DropboxValidationView(string appKey) : this(appKey, BuilderHelper.CreateBuilder("Views.Login.DropboxValidationView"))
        {
        }

        private DropboxValidationView(string appKey, Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("DropboxAuthenticationWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            var webview = WebView.NewWebView();

            this.webView = new WebView(webview, WebView.webview_get_view(webview), this.ChangedHandler, this.FailedHandler, null);
            this.webView.SetCallback();
            this.webView.AcceptCookies();
            vbox.PackStart(this.webView, true, true, 0);
            
            // The "N" format gives 32 hex digits with no hyphens. The same value must come back in
            // the redirect, or the result is dropped.
            this.oauth2State = Guid.NewGuid().ToString("N");
            var auhtUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, appKey, new Uri(RedirectUri), this.oauth2State, false, false);
            
            this.webView.Open(auhtUri.ToString());
            
            this.ShowAll();
        }
        
        private readonly WebView webView;
        private string oauth2State;

        public void Open(string url)
        {
            this.webView.Open(url);
        }
        
        public void Close()
        {
            this.webView.CloseWebView();
            this.Respond(ResponseType.Accept);
        }

        /// <summary>
        /// Token is stored before Close responds Accept, so it is already set when the response is
        /// handled.
        /// </summary>
        public void SetToken(string token)
        {
            this.Token = token;
            
            this.webView.CloseWebView();
            
            this.Close();
        }

        void HandleUrl(string url)
        {
            var uri = new Uri(url);
            if (!uri.ToString().StartsWith(DropboxValidationView.RedirectUri, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                // Any ArgumentException from parsing is swallowed below, so a redirect without a
                // usable fragment leaves the dialog waiting.
                var result = DropboxOAuth2Helper.ParseTokenFragment(uri);
                if (result.State != this.oauth2State)
                {
                    return;
                }
                this.SetToken(result.AccessToken);
                
            }
            catch (ArgumentException)
            {
            }
        }

        private bool ChangedHandler(WebView.LoadChangedStruct evnt)
        {
            switch (evnt.evntType)
            {
                case WebView.LoadEvntType.WEBKIT_LOAD_FINISHED:
                    Uri uri = new Uri(this.webView.GetUri());
                    this.HandleUrl(uri.ToString());
                    return true;
            }

            return true;
        }
        
        bool FailedHandler(WebView.LoadFailedStruct evnt)
        {
            Uri uri = new Uri(evnt.failed_uri);
            this.HandleUrl(uri.ToString());
            return true;
        }
    }
}
