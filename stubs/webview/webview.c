/*
 * Stand-in for the maker's native web view library (libDaldevelWebView.so), which only the maker
 * ships: each call hands on to Debian's WebKitGTK (webkit2gtk-4.1).
 * Only the calls the client makes are here.
 */
#include <webkit2/webkit2.h>

/* What the load callbacks get (LoadChangedStruct and LoadFailedStruct of Client.Controls.WebView). */
typedef struct { WebKitLoadEvent event; } LoadChanged;
typedef struct { const char *failed_uri; } LoadFailed;

/* The opaque handle the client holds; it keeps its own reference on the view. */
typedef struct
{
    WebKitWebView *view;
    gboolean (*changed)(LoadChanged);
    gboolean (*failed)(LoadFailed);
    void (*js_ready)(void);
    char *js_result;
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

const char *webview_get_uri(void *webview)
{
    return webkit_web_view_get_uri(((DaldevelWebView *) webview)->view);
}

static void on_load_changed(WebKitWebView *view, WebKitLoadEvent event, DaldevelWebView *webview)
{
    if (webview->changed)
        webview->changed((LoadChanged) { event });
}

static gboolean on_load_failed(WebKitWebView *view, WebKitLoadEvent event, gchar *uri, GError *error, DaldevelWebView *webview)
{
    return webview->failed ? webview->failed((LoadFailed) { uri }) : FALSE;
}

/* Stops loading and calls back no more (the client's delegates may be gone). */
void webview_close(void *webview)
{
    DaldevelWebView *w = webview;
    w->changed = NULL;
    w->failed = NULL;
    w->js_ready = NULL;
    webkit_web_view_stop_loading(w->view);
}

static void on_destroy(GtkWidget *view, DaldevelWebView *webview)
{
    webview_close(webview);
}

/* The client's callbacks of each load event, each failed load and each script result (any may be
   NULL). */
void webview_set_callback(void *webview, gboolean (*changed)(LoadChanged), gboolean (*failed)(LoadFailed), void (*js_ready)(void))
{
    DaldevelWebView *w = webview;
    w->changed = changed;
    w->failed = failed;
    w->js_ready = js_ready;
    g_signal_connect(w->view, "load-changed", G_CALLBACK(on_load_changed), w);
    g_signal_connect(w->view, "load-failed", G_CALLBACK(on_load_failed), w);
    g_signal_connect(w->view, "destroy", G_CALLBACK(on_destroy), w);
}

/* Accepts every cookie and keeps them in the SQLite file at path (moz_cookies). */
void webview_accept_cookies(void *webview, const char *path)
{
    WebKitWebsiteDataManager *data = webkit_web_context_get_website_data_manager(webkit_web_view_get_context(((DaldevelWebView *) webview)->view));
    WebKitCookieManager *cookies = webkit_website_data_manager_get_cookie_manager(data);
    webkit_cookie_manager_set_accept_policy(cookies, WEBKIT_COOKIE_POLICY_ACCEPT_ALWAYS);
    webkit_cookie_manager_set_persistent_storage(cookies, path, WEBKIT_COOKIE_PERSISTENT_STORAGE_SQLITE);
}

static void on_script_done(GObject *view, GAsyncResult *result, gpointer data)
{
    DaldevelWebView *w = data;
    JSCValue *value = webkit_web_view_evaluate_javascript_finish(WEBKIT_WEB_VIEW(view), result, NULL);
    g_free(w->js_result);
    w->js_result = value ? jsc_value_to_string(value) : NULL;
    g_clear_object(&value);
    if (w->js_ready)
        w->js_ready();
}

/* Runs script in the page; its result, as text, is kept for webview_get_javascript_respond. */
void webview_evaluate_javascript(void *webview, const char *script)
{
    webkit_web_view_evaluate_javascript(((DaldevelWebView *) webview)->view, script, -1, NULL, NULL, NULL, on_script_done, webview);
}

const char *webview_get_javascript_respond(void *webview)
{
    return ((DaldevelWebView *) webview)->js_result;
}
