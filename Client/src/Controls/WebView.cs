using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Client.Controls
{
    /// <summary>
    /// GTK widget over the native web view library (libDaldevelWebView.so).
    /// </summary>
    public class WebView : Gtk.Widget
    {
        private const string Library = "libDaldevelWebView.so";

        private readonly IntPtr webView;

        [DllImport(Library)]
        private static extern IntPtr webview_new();

        /// <summary>
        /// Returns the GTK widget of a native web view, as a reference that the caller owns.
        /// </summary>
        [DllImport(Library)]
        public static extern IntPtr webview_get_view(IntPtr webview);

        [DllImport(Library)]
        private static extern void webview_open(IntPtr webview, byte[] url);

        [DllImport(Library)]
        private static extern void webview_load_html(IntPtr webview, byte[] html);

        [DllImport(Library)]
        private static extern IntPtr webview_get_uri(IntPtr webview);

        [DllImport(Library)]
        private static extern void webview_set_callback(IntPtr webview, LoadChangedHandler changed, LoadFailedHandler failed, JavaScriptReadyHandler jsReady);

        [DllImport(Library)]
        private static extern void webview_accept_cookies(IntPtr webview, byte[] path);

        [DllImport(Library)]
        private static extern void webview_evaluate_javascript(IntPtr webview, byte[] script);

        [DllImport(Library)]
        private static extern IntPtr webview_get_javascript_respond(IntPtr webview);

        [DllImport(Library)]
        private static extern void webview_close(IntPtr webview);

        /// <summary>
        /// Values of WebKitLoadEvent.
        /// </summary>
        public enum LoadEvntType
        {
            WEBKIT_LOAD_FINISHED = 3,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LoadChangedStruct
        {
            public LoadEvntType evntType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LoadFailedStruct
        {
            public string failed_uri;
        }

        /// <summary>
        /// A load event; true when handled.
        /// </summary>
        public delegate bool LoadChangedHandler(LoadChangedStruct evnt);

        /// <summary>
        /// A failed load; true when handled (no error page is shown).
        /// </summary>
        public delegate bool LoadFailedHandler(LoadFailedStruct evnt);

        /// <summary>
        /// The result of EvaluateJavaScript is ready (GetJavaScriptRespond).
        /// </summary>
        public delegate void JavaScriptReadyHandler();

        private readonly LoadChangedHandler changedHandler;
        private readonly LoadFailedHandler failedHandler;
        private readonly JavaScriptReadyHandler jsReadyHandler;

        /// <summary>
        /// Creates a native web view and returns its handle.
        /// </summary>
        public static IntPtr NewWebView()
        {
            return webview_new();
        }

        /// <summary>
        /// Wraps the native web view <paramref name="webview"/> whose widget is <paramref name="view"/>.
        /// </summary>
        public WebView(IntPtr webview, IntPtr view) : base(view)
        {
            webView = webview;
        }

        /// <summary>
        /// Wraps the native web view and keeps the handlers that SetCallback hands to it (any may
        /// be null).
        /// </summary>
        public WebView(IntPtr webview, IntPtr view, LoadChangedHandler changed, LoadFailedHandler failed, JavaScriptReadyHandler jsReady) : this(webview, view)
        {
            changedHandler = changed;
            failedHandler = failed;
            jsReadyHandler = jsReady;
        }

        public void SetCallback()
        {
            webview_set_callback(webView, changedHandler, failedHandler, jsReadyHandler);
        }

        /// <summary>
        /// Accepts cookies and keeps them in cookies.txt of the settings folder, where the
        /// sign-in reads them back.
        /// </summary>
        public void AcceptCookies()
        {
            webview_accept_cookies(webView, ToUtf8(System.IO.Path.Combine(Daldevel.RemoteDesktopManager.Managers.FileManager.ApplicationHomeDirectory, "cookies.txt")));
        }

        public string GetUri()
        {
            return GLib.Marshaller.Utf8PtrToString(webview_get_uri(webView));
        }

        /// <summary>
        /// Runs the script in the page; its result comes to the JavaScript handler.
        /// </summary>
        public void EvaluateJavaScript(string script)
        {
            webview_evaluate_javascript(webView, ToUtf8(script));
        }

        /// <summary>
        /// The text of the last script's result; null when it gave none.
        /// </summary>
        public string GetJavaScriptRespond()
        {
            return GLib.Marshaller.Utf8PtrToString(webview_get_javascript_respond(webView));
        }

        /// <summary>
        /// Stops loading; the handlers are called no more.
        /// </summary>
        public void CloseWebView()
        {
            webview_close(webView);
        }

        /// <summary>
        /// Loads the page at the given URL.
        /// </summary>
        public void Open(string url)
        {
            webview_open(webView, ToUtf8(url));
        }

        /// <summary>
        /// Shows the given HTML text.
        /// </summary>
        public void LoadHtml(string html)
        {
            webview_load_html(webView, ToUtf8(html));
        }

        /// <summary>
        /// Null-terminated UTF-8 bytes of the text; null gives an empty string.
        /// </summary>
        private static byte[] ToUtf8(string text)
        {
            return Encoding.UTF8.GetBytes((text ?? string.Empty) + "\0");
        }
    }
}
