/*
 * Stand-in for the maker's native web view library (libDaldevelWebView.so), which only the maker
 * ships: each call hands on to Debian's WebKitGTK (webkit2gtk-4.1).
 * Only the calls the client makes are here.
 */
#include <webkit2/webkit2.h>

/* The opaque handle the client holds; it keeps its own reference on the view. */
typedef struct
{
    WebKitWebView *view;
} DaldevelWebView;

void *webview_new(void)
{
    DaldevelWebView *webview = g_new0(DaldevelWebView, 1);
    webview->view = WEBKIT_WEB_VIEW(webkit_web_view_new());
    g_object_ref_sink(webview->view);
    return webview;
}

/* Returns a new reference on the view, which the caller owns (the GtkSharp wrapper takes it over);
   the handle keeps its own. */
GtkWidget *webview_get_view(void *webview)
{
    return GTK_WIDGET(g_object_ref(((DaldevelWebView *) webview)->view));
}

void webview_open(void *webview, const char *url)
{
    webkit_web_view_load_uri(((DaldevelWebView *) webview)->view, url);
}

void webview_load_html(void *webview, const char *html)
{
    webkit_web_view_load_html(((DaldevelWebView *) webview)->view, html, "about:blank");
}
