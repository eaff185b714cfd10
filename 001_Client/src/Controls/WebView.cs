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
