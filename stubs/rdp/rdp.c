/*
 * Stand-in for the maker's native RDP library (libDaldevelRdp.so), which only the maker ships:
 * it hands the work on to Debian's FreeRDP 2 (libfreerdp2, libfreerdp-client2, libwinpr2).
 * It exports the functions that NativeRDP.cs (Daldevel.NativeSessions) imports, with that C ABI:
 *
 *  - every function is cdecl; a managed bool is a 4-byte int, a managed string a UTF-8 char*
 *    that is copied here;
 *  - nrdp_create_instance returns the freerdp instance, which every call and every callback
 *    carries; nrdp_free_instance releases it;
 *  - the frame buffer is the managed side's memory (UnmanagedMemoryBuffer): FreeRDP's software
 *    GDI draws straight into it, 32 bits a pixel in the byte order B, G, R, X (PIXEL_FORMAT_BGRX32;
 *    the fourth byte has no meaning, so it reads as a Cairo RGB24 surface), rows of (width
 *    rounded up to even) * 4 bytes. It is handed in with
 *    nrdp_set_initial_buffer, again with every nrdp_check_event_handles, and as the return value
 *    of the desktop-size-changed callback (the managed side frees the old one in that callback);
 *  - the managed update thread runs the loop: nrdp_wait_for_single_object waits for the server,
 *    nrdp_check_event_handles handles what came and raises the callbacks, and returns 0 once the
 *    session ended;
 *  - nrdp_connect returns 1 or 0, nrdp_get_last_error FreeRDP's last error code.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <sys/socket.h>
#include <unistd.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include <winpr/crt.h>
#include <winpr/input.h>
#include <winpr/synch.h>

#include <freerdp/addin.h>
#include <freerdp/channels/channels.h>
#include <freerdp/client/channels.h>
#include <freerdp/client/cliprdr.h>
#include <freerdp/client/cmdline.h>
#include <freerdp/client/rdpgfx.h>
#include <freerdp/codec/color.h>
#include <freerdp/error.h>
#include <freerdp/event.h>
#include <freerdp/freerdp.h>
#include <freerdp/gdi/gdi.h>
#include <freerdp/gdi/gfx.h>
#include <freerdp/graphics.h>
#include <freerdp/input.h>
#include <freerdp/locale/keyboard.h>
#include <freerdp/settings.h>

#define EXPORT __attribute__((visibility("default")))

#define BUFFER_FORMAT PIXEL_FORMAT_BGRX32
#define CURSOR_FORMAT PIXEL_FORMAT_RGBA32

typedef void (*region_updated_cb)(void *instance, int x, int y, int width, int height);
typedef int (*authenticate_cb)(void *instance, char **username, char **password, char **domain);
typedef void *(*desktop_size_changed_cb)(void *instance, int width, int height);
typedef int (*verify_x509_cb)(void *instance, const BYTE *data, int length, const char *hostname,
                              int port, uint32_t flags);
typedef void (*new_cursor_cb)(void *instance, uint32_t id, void *data, int x, int y, int w, int h,
                              int hotX, int hotY);
typedef void *(*free_cursor_cb)(void *instance, uint32_t id);
typedef void (*set_cursor_cb)(void *instance, uint32_t id);
typedef void (*default_cursor_cb)(void *instance);
typedef void (*clipboard_cb)(void *instance, const char *buffer, int length);
typedef void (*error_cb)(void *instance, int code);

typedef struct nrdp_context
{
    rdpContext context; /* first: FreeRDP allocates ContextSize bytes */

    struct nrdp_context *next; /* registry of live instances */
    int refs;
    BOOL released;

    region_updated_cb on_region_updated;
    authenticate_cb on_authenticate;
    desktop_size_changed_cb on_desktop_size_changed;
    verify_x509_cb on_verify_x509;
    new_cursor_cb on_new_cursor;
    free_cursor_cb on_free_cursor;
    set_cursor_cb on_set_cursor;
    default_cursor_cb on_default_cursor;
    clipboard_cb on_clipboard;
    error_cb on_error;

    BYTE *buffer;           /* the managed buffer the GDI draws into */
    UINT32 requested_width;
    UINT32 requested_height;
    int codec_level;
    BOOL connected;
    BOOL sync_toggle_pending;
    UINT32 next_cursor_id;
    UINT32 null_cursor_id;
    void *null_cursor_data;

    CliprdrClientContext *cliprdr;
    BOOL clipboard_ready;   /* the server sent Monitor Ready: formats may be exchanged */
    pthread_mutex_t clipboard_lock;
    char *local_text;       /* text the client offers the server (UTF-8) */
    UINT32 requested_format;
} nrdpContext;

/* The pointer object FreeRDP allocates (rdpPointer.size). */
typedef struct
{
    rdpPointer pointer;
    UINT32 id;
    BYTE *rgba;
} nrdpPointer;

#define CF_TEXT_ID 1
#define CF_UNICODETEXT_ID 13

/* Security protocols of the RDP negotiation (MS-RDPBCGR 2.2.1.1.1), as in SelectedProtocol. */
#define PROTOCOL_HYBRID 0x00000002
#define PROTOCOL_HYBRID_EX 0x00000008

/* Live instances. Every exported call holds a reference while it runs, so an instance that
   nrdp_free_instance releases on one thread (the managed update thread) is only destroyed once
   calls from other threads (input from the UI thread) have returned; later calls with the
   pointer are ignored. */
static pthread_mutex_t registry_lock = PTHREAD_MUTEX_INITIALIZER;
static struct nrdp_context *registry;

static void destroy_instance(freerdp *instance);

static nrdpContext *acquire(void *handle)
{
    nrdpContext *found = NULL;
    pthread_mutex_lock(&registry_lock);
    for (nrdpContext *c = registry; c; c = c->next)
    {
        if (c->context.instance == handle && !c->released)
        {
            c->refs++;
            found = c;
            break;
        }
    }
    pthread_mutex_unlock(&registry_lock);
    return found;
}

static void release(nrdpContext *c)
{
    BOOL destroy = FALSE;
    pthread_mutex_lock(&registry_lock);
    if (--c->refs == 0)
    {
        nrdpContext **link = &registry;
        while (*link && *link != c)
        {
            link = &(*link)->next;
        }
        if (*link)
        {
            *link = c->next;
        }
        destroy = TRUE;
    }
    pthread_mutex_unlock(&registry_lock);
    if (destroy)
    {
        destroy_instance(c->context.instance);
    }
}

static void release_on_exit(nrdpContext **c)
{
    if (*c)
    {
        release(*c);
    }
}

/* Takes a reference on the instance for the rest of the calling function. */
#define ACQUIRE(handle) nrdpContext *c __attribute__((cleanup(release_on_exit))) = acquire(handle)

static UINT32 buffer_stride(UINT32 width)
{
    return (width + (width % 2)) * 4;
}

/* ---- drawing ----------------------------------------------------------------------------- */

static BOOL nrdp_begin_paint(rdpContext *context)
{
    rdpGdi *gdi = context->gdi;
    if (!gdi || !gdi->primary || !gdi->primary->hdc || !gdi->primary->hdc->hwnd)
    {
        return FALSE;
    }
    gdi->primary->hdc->hwnd->invalid->null = TRUE;
    gdi->primary->hdc->hwnd->ninvalid = 0;
    return TRUE;
}

static BOOL nrdp_end_paint(rdpContext *context)
{
    nrdpContext *c = (nrdpContext *) context;
    rdpGdi *gdi = context->gdi;
    if (!gdi || !gdi->primary || !gdi->primary->hdc || !gdi->primary->hdc->hwnd)
    {
        return FALSE;
    }
    HGDI_WND hwnd = gdi->primary->hdc->hwnd;
    if (hwnd->invalid->null)
    {
        return TRUE;
    }
    if (c->on_region_updated)
    {
        INT32 count = hwnd->ninvalid;
        HGDI_RGN rects = hwnd->cinvalid;
        if (count <= 0 || !rects)
        {
            count = 1;
            rects = hwnd->invalid;
        }
        for (INT32 i = 0; i < count; i++)
        {
            INT32 x = rects[i].x, y = rects[i].y, w = rects[i].w, h = rects[i].h;
            if (x < 0) { w += x; x = 0; }
            if (y < 0) { h += y; y = 0; }
            if (x + w > gdi->width) { w = gdi->width - x; }
            if (y + h > gdi->height) { h = gdi->height - y; }
            if (w > 0 && h > 0)
            {
                c->on_region_updated(context->instance, x, y, w, h);
            }
        }
    }
    hwnd->invalid->null = TRUE;
    hwnd->ninvalid = 0;
    return TRUE;
}

/* Asks the managed side for a buffer of the new size and points the GDI at it. */
static BOOL nrdp_desktop_resize(rdpContext *context)
{
    nrdpContext *c = (nrdpContext *) context;
    rdpSettings *settings = context->settings;
    UINT32 width = freerdp_settings_get_uint32(settings, FreeRDP_DesktopWidth);
    UINT32 height = freerdp_settings_get_uint32(settings, FreeRDP_DesktopHeight);
    BYTE *buffer = c->on_desktop_size_changed
        ? c->on_desktop_size_changed(context->instance, (int) width, (int) height) : NULL;
    c->buffer = buffer;
    if (!context->gdi)
    {
        return TRUE;
    }
    EnterCriticalSection(&context->update->mux);
    /* Without a managed buffer the GDI keeps one of its own. */
    BOOL ok = buffer
        ? gdi_resize_ex(context->gdi, width, height, buffer_stride(width), BUFFER_FORMAT, buffer, NULL)
        : gdi_resize(context->gdi, width, height);
    LeaveCriticalSection(&context->update->mux);
    return ok;
}

/* ---- pointer ----------------------------------------------------------------------------- */

static void announce_cursor(nrdpContext *c, UINT32 id, BYTE *rgba, UINT32 w, UINT32 h, UINT32 hotX,
                            UINT32 hotY)
{
    if (c->on_new_cursor)
    {
        c->on_new_cursor(c->context.instance, id, rgba, (int) hotX, (int) hotY, (int) w, (int) h,
                         (int) hotX, (int) hotY);
    }
}

/* Frees a cursor's pixels: the managed side returns the pointer it no longer holds. */
static void release_cursor(nrdpContext *c, UINT32 id, BYTE *rgba)
{
    void *returned = rgba;
    if (c->on_free_cursor)
    {
        returned = c->on_free_cursor(c->context.instance, id);
    }
    if (returned)
    {
        free(returned);
    }
}

static BOOL nrdp_pointer_new(rdpContext *context, rdpPointer *pointer)
{
    nrdpContext *c = (nrdpContext *) context;
    nrdpPointer *p = (nrdpPointer *) pointer;
    size_t size = (size_t) pointer->width * pointer->height * 4;
    p->rgba = calloc(size ? size : 4, 1);
    if (!p->rgba)
    {
        return FALSE;
    }
    if (size && !freerdp_image_copy_from_pointer_data(
                    p->rgba, CURSOR_FORMAT, pointer->width * 4, 0, 0, pointer->width,
                    pointer->height, pointer->xorMaskData, pointer->lengthXorMask,
                    pointer->andMaskData, pointer->lengthAndMask, pointer->xorBpp,
                    context->gdi ? &context->gdi->palette : NULL))
    {
        free(p->rgba);
        p->rgba = NULL;
        return FALSE;
    }
    p->id = ++c->next_cursor_id;
    announce_cursor(c, p->id, p->rgba, pointer->width, pointer->height, pointer->xPos,
                    pointer->yPos);
    return TRUE;
}

static void nrdp_pointer_free(rdpContext *context, rdpPointer *pointer)
{
    nrdpContext *c = (nrdpContext *) context;
    nrdpPointer *p = (nrdpPointer *) pointer;
    if (p->rgba)
    {
        release_cursor(c, p->id, p->rgba);
        p->rgba = NULL;
    }
}

static BOOL nrdp_pointer_set(rdpContext *context, const rdpPointer *pointer)
{
    nrdpContext *c = (nrdpContext *) context;
    if (c->on_set_cursor)
    {
        c->on_set_cursor(context->instance, ((const nrdpPointer *) pointer)->id);
    }
    return TRUE;
}

/* A hidden pointer: a transparent 1x1 cursor, made once. */
static BOOL nrdp_pointer_set_null(rdpContext *context)
{
    nrdpContext *c = (nrdpContext *) context;
    if (!c->null_cursor_id)
    {
        c->null_cursor_data = calloc(1, 4);
        if (!c->null_cursor_data)
        {
            return FALSE;
        }
        c->null_cursor_id = ++c->next_cursor_id;
        announce_cursor(c, c->null_cursor_id, c->null_cursor_data, 1, 1, 0, 0);
    }
    if (c->on_set_cursor)
    {
        c->on_set_cursor(context->instance, c->null_cursor_id);
    }
    return TRUE;
}

static BOOL nrdp_pointer_set_default(rdpContext *context)
{
    nrdpContext *c = (nrdpContext *) context;
    if (c->on_default_cursor)
    {
        c->on_default_cursor(context->instance);
    }
    return TRUE;
}

/* The server moving the pointer: the local pointer stays where the user has it. */
static BOOL nrdp_pointer_set_position(rdpContext *context, UINT32 x, UINT32 y)
{
    return TRUE;
}

static void register_pointer(rdpContext *context)
{
    rdpPointer pointer;
    memset(&pointer, 0, sizeof(pointer));
    pointer.size = sizeof(nrdpPointer);
    pointer.New = nrdp_pointer_new;
    pointer.Free = nrdp_pointer_free;
    pointer.Set = nrdp_pointer_set;
    pointer.SetNull = nrdp_pointer_set_null;
    pointer.SetDefault = nrdp_pointer_set_default;
    pointer.SetPosition = nrdp_pointer_set_position;
    graphics_register_pointer(context->graphics, &pointer);
}

/* ---- clipboard (cliprdr) ----------------------------------------------------------------- */

static UINT send_client_format_list(nrdpContext *c)
{
    CLIPRDR_FORMAT formats[2];
    CLIPRDR_FORMAT_LIST list;
    memset(&list, 0, sizeof(list));
    memset(formats, 0, sizeof(formats));
    pthread_mutex_lock(&c->clipboard_lock);
    BOOL has_text = c->local_text != NULL;
    pthread_mutex_unlock(&c->clipboard_lock);
    if (has_text)
    {
        formats[0].formatId = CF_UNICODETEXT_ID;
        formats[1].formatId = CF_TEXT_ID;
        list.numFormats = 2;
        list.formats = formats;
    }
    list.msgType = CB_FORMAT_LIST;
    return c->cliprdr->ClientFormatList(c->cliprdr, &list);
}

static UINT cliprdr_monitor_ready(CliprdrClientContext *cliprdr, const CLIPRDR_MONITOR_READY *ready)
{
    nrdpContext *c = cliprdr->custom;
    CLIPRDR_CAPABILITIES capabilities;
    CLIPRDR_GENERAL_CAPABILITY_SET general;
    memset(&capabilities, 0, sizeof(capabilities));
    memset(&general, 0, sizeof(general));
    capabilities.cCapabilitiesSets = 1;
    capabilities.capabilitySets = (CLIPRDR_CAPABILITY_SET *) &general;
    general.capabilitySetType = CB_CAPSTYPE_GENERAL;
    general.capabilitySetLength = 12;
    general.version = CB_CAPS_VERSION_2;
    general.generalFlags = CB_USE_LONG_FORMAT_NAMES;
    UINT rc = cliprdr->ClientCapabilities(cliprdr, &capabilities);
    if (rc != CHANNEL_RC_OK)
    {
        return rc;
    }
    c->clipboard_ready = TRUE;
    return send_client_format_list(c);
}

static UINT cliprdr_server_capabilities(CliprdrClientContext *cliprdr,
                                        const CLIPRDR_CAPABILITIES *capabilities)
{
    return CHANNEL_RC_OK;
}

static UINT cliprdr_server_format_list(CliprdrClientContext *cliprdr, const CLIPRDR_FORMAT_LIST *list)
{
    nrdpContext *c = cliprdr->custom;
    CLIPRDR_FORMAT_LIST_RESPONSE response;
    memset(&response, 0, sizeof(response));
    response.msgType = CB_FORMAT_LIST_RESPONSE;
    response.msgFlags = CB_RESPONSE_OK;
    UINT rc = cliprdr->ClientFormatListResponse(cliprdr, &response);
    if (rc != CHANNEL_RC_OK)
    {
        return rc;
    }
    UINT32 wanted = 0;
    for (UINT32 i = 0; i < list->numFormats; i++)
    {
        if (list->formats[i].formatId == CF_UNICODETEXT_ID)
        {
            wanted = CF_UNICODETEXT_ID;
            break;
        }
        if (list->formats[i].formatId == CF_TEXT_ID)
        {
            wanted = CF_TEXT_ID;
        }
    }
    if (!wanted)
    {
        return CHANNEL_RC_OK;
    }
    c->requested_format = wanted;
    CLIPRDR_FORMAT_DATA_REQUEST request;
    memset(&request, 0, sizeof(request));
    request.msgType = CB_FORMAT_DATA_REQUEST;
    request.requestedFormatId = wanted;
    return cliprdr->ClientFormatDataRequest(cliprdr, &request);
}

static UINT cliprdr_server_format_list_response(CliprdrClientContext *cliprdr,
                                                const CLIPRDR_FORMAT_LIST_RESPONSE *response)
{
    return CHANNEL_RC_OK;
}

/* The server wants the text the client offered: UTF-16LE (or ANSI), CRLF line ends, NUL
   terminated. */
static UINT cliprdr_server_format_data_request(CliprdrClientContext *cliprdr,
                                               const CLIPRDR_FORMAT_DATA_REQUEST *request)
{
    nrdpContext *c = cliprdr->custom;
    CLIPRDR_FORMAT_DATA_RESPONSE response;
    memset(&response, 0, sizeof(response));
    response.msgType = CB_FORMAT_DATA_RESPONSE;
    response.msgFlags = CB_RESPONSE_FAIL;

    pthread_mutex_lock(&c->clipboard_lock);
    char *crlf = NULL;
    if (c->local_text)
    {
        size_t length = strlen(c->local_text);
        crlf = malloc(length * 2 + 1);
        if (crlf)
        {
            size_t n = 0;
            for (size_t i = 0; i < length; i++)
            {
                if (c->local_text[i] == '\n' && (i == 0 || c->local_text[i - 1] != '\r'))
                {
                    crlf[n++] = '\r';
                }
                crlf[n++] = c->local_text[i];
            }
            crlf[n] = '\0';
        }
    }
    pthread_mutex_unlock(&c->clipboard_lock);

    BYTE *data = NULL;
    if (crlf && request->requestedFormatId == CF_UNICODETEXT_ID)
    {
        WCHAR *wide = NULL;
        int units = ConvertToUnicode(CP_UTF8, 0, crlf, -1, &wide, 0);
        if (units > 0 && wide)
        {
            data = (BYTE *) wide;
            response.dataLen = (UINT32) units * sizeof(WCHAR); /* units counts the NUL */
            response.msgFlags = CB_RESPONSE_OK;
        }
    }
    else if (crlf && request->requestedFormatId == CF_TEXT_ID)
    {
        data = (BYTE *) crlf;
        crlf = NULL;
        response.dataLen = (UINT32) strlen((char *) data) + 1;
        response.msgFlags = CB_RESPONSE_OK;
    }
    response.requestedFormatData = data;
    UINT rc = cliprdr->ClientFormatDataResponse(cliprdr, &response);
    free(data);
    free(crlf);
    return rc;
}

/* The server's text: handed to the managed side as UTF-8 with LF line ends. */
static UINT cliprdr_server_format_data_response(CliprdrClientContext *cliprdr,
                                                const CLIPRDR_FORMAT_DATA_RESPONSE *response)
{
    nrdpContext *c = cliprdr->custom;
    if ((response->msgFlags & CB_RESPONSE_FAIL) || !response->requestedFormatData)
    {
        return CHANNEL_RC_OK;
    }
    char *text = NULL;
    if (c->requested_format == CF_UNICODETEXT_ID)
    {
        int units = (int) (response->dataLen / sizeof(WCHAR));
        const WCHAR *wide = (const WCHAR *) response->requestedFormatData;
        while (units > 0 && wide[units - 1] == 0)
        {
            units--;
        }
        if (units == 0)
        {
            text = strdup("");
        }
        else if (ConvertFromUnicode(CP_UTF8, 0, wide, units, &text, 0, NULL, NULL) <= 0)
        {
            text = NULL;
        }
    }
    else
    {
        text = strndup((const char *) response->requestedFormatData, response->dataLen);
    }
    if (!text)
    {
        return CHANNEL_RC_OK;
    }
    size_t n = 0;
    for (size_t i = 0; text[i]; i++)
    {
        if (!(text[i] == '\r' && text[i + 1] == '\n'))
        {
            text[n++] = text[i];
        }
    }
    text[n] = '\0';
    if (c->on_clipboard)
    {
        c->on_clipboard(c->context.instance, text, (int) n);
    }
    free(text);
    return CHANNEL_RC_OK;
}

static void cliprdr_attach(nrdpContext *c, CliprdrClientContext *cliprdr)
{
    cliprdr->custom = c;
    cliprdr->MonitorReady = cliprdr_monitor_ready;
    cliprdr->ServerCapabilities = cliprdr_server_capabilities;
    cliprdr->ServerFormatList = cliprdr_server_format_list;
    cliprdr->ServerFormatListResponse = cliprdr_server_format_list_response;
    cliprdr->ServerFormatDataRequest = cliprdr_server_format_data_request;
    cliprdr->ServerFormatDataResponse = cliprdr_server_format_data_response;
    c->cliprdr = cliprdr;
}

/* ---- channels ---------------------------------------------------------------------------- */

static void on_channel_connected(void *ctx, ChannelConnectedEventArgs *e)
{
    nrdpContext *c = ctx;
    if (strcmp(e->name, RDPGFX_DVC_CHANNEL_NAME) == 0)
    {
        gdi_graphics_pipeline_init(c->context.gdi, (RdpgfxClientContext *) e->pInterface);
    }
    else if (strcmp(e->name, CLIPRDR_SVC_CHANNEL_NAME) == 0)
    {
        cliprdr_attach(c, (CliprdrClientContext *) e->pInterface);
    }
}

static void on_channel_disconnected(void *ctx, ChannelDisconnectedEventArgs *e)
{
    nrdpContext *c = ctx;
    if (strcmp(e->name, RDPGFX_DVC_CHANNEL_NAME) == 0)
    {
        gdi_graphics_pipeline_uninit(c->context.gdi, (RdpgfxClientContext *) e->pInterface);
    }
    else if (strcmp(e->name, CLIPRDR_SVC_CHANNEL_NAME) == 0)
    {
        ((CliprdrClientContext *) e->pInterface)->custom = NULL;
        c->clipboard_ready = FALSE;
        c->cliprdr = NULL;
    }
}

/* ---- connection callbacks ---------------------------------------------------------------- */

static BOOL nrdp_pre_connect(freerdp *instance)
{
    rdpContext *context = instance->context;
    rdpSettings *settings = instance->settings;
    freerdp_settings_set_uint32(settings, FreeRDP_OsMajorType, OSMAJORTYPE_UNIX);
    freerdp_settings_set_uint32(settings, FreeRDP_OsMinorType, OSMINORTYPE_NATIVE_XSERVER);

    /* The drawing orders FreeRDP's software GDI can draw. */
    BYTE *orders = settings->OrderSupport;
    memset(orders, 0, 32);
    orders[NEG_DSTBLT_INDEX] = TRUE;
    orders[NEG_PATBLT_INDEX] = TRUE;
    orders[NEG_SCRBLT_INDEX] = TRUE;
    orders[NEG_OPAQUE_RECT_INDEX] = TRUE;
    orders[NEG_MULTIDSTBLT_INDEX] = FALSE;
    orders[NEG_MULTIPATBLT_INDEX] = FALSE;
    orders[NEG_MULTISCRBLT_INDEX] = FALSE;
    orders[NEG_MULTIOPAQUERECT_INDEX] = TRUE;
    orders[NEG_LINETO_INDEX] = TRUE;
    orders[NEG_POLYLINE_INDEX] = TRUE;
    orders[NEG_MEMBLT_INDEX] = settings->BitmapCacheEnabled;
    orders[NEG_MEM3BLT_INDEX] = settings->BitmapCacheEnabled;
    orders[NEG_MEMBLT_V2_INDEX] = settings->BitmapCacheEnabled;
    orders[NEG_MEM3BLT_V2_INDEX] = settings->BitmapCacheEnabled;
    orders[NEG_GLYPH_INDEX_INDEX] = settings->GlyphSupportLevel != GLYPH_SUPPORT_NONE;
    orders[NEG_FAST_INDEX_INDEX] = settings->GlyphSupportLevel != GLYPH_SUPPORT_NONE;
    orders[NEG_FAST_GLYPH_INDEX] = settings->GlyphSupportLevel != GLYPH_SUPPORT_NONE;
    orders[NEG_POLYGON_SC_INDEX] = TRUE;
    orders[NEG_POLYGON_CB_INDEX] = TRUE;
    orders[NEG_ELLIPSE_SC_INDEX] = FALSE;
    orders[NEG_ELLIPSE_CB_INDEX] = FALSE;

    PubSub_SubscribeChannelConnected(context->pubSub, on_channel_connected);
    PubSub_SubscribeChannelDisconnected(context->pubSub, on_channel_disconnected);
    if (!freerdp_client_load_addins(context->channels, settings))
    {
        return FALSE;
    }
    freerdp_settings_set_uint32(settings, FreeRDP_KeyboardLayout,
                                freerdp_keyboard_init(freerdp_settings_get_uint32(settings, FreeRDP_KeyboardLayout)));
    return TRUE;
}

static BOOL nrdp_post_connect(freerdp *instance)
{
    nrdpContext *c = (nrdpContext *) instance->context;
    rdpSettings *settings = instance->settings;
    UINT32 width = freerdp_settings_get_uint32(settings, FreeRDP_DesktopWidth);
    UINT32 height = freerdp_settings_get_uint32(settings, FreeRDP_DesktopHeight);

    /* The server may have settled on another size than the buffer was made for. */
    if ((width != c->requested_width || height != c->requested_height || !c->buffer) &&
        c->on_desktop_size_changed)
    {
        c->buffer = c->on_desktop_size_changed(instance, (int) width, (int) height);
    }
    if (!gdi_init_ex(instance, BUFFER_FORMAT, buffer_stride(width), c->buffer, NULL))
    {
        return FALSE;
    }
    register_pointer(instance->context);
    instance->update->BeginPaint = nrdp_begin_paint;
    instance->update->EndPaint = nrdp_end_paint;
    instance->update->DesktopResize = nrdp_desktop_resize;
    c->connected = TRUE;
    return TRUE;
}

static void nrdp_post_disconnect(freerdp *instance)
{
    nrdpContext *c = (nrdpContext *) instance->context;
    if (!c)
    {
        return;
    }
    c->connected = FALSE;
    PubSub_UnsubscribeChannelConnected(instance->context->pubSub, on_channel_connected);
    PubSub_UnsubscribeChannelDisconnected(instance->context->pubSub, on_channel_disconnected);
    gdi_free(instance);
}

/* FreeRDP hands pointers to its own settings strings; the managed side gets copies and whatever
   it returns is put back. */
static BOOL nrdp_authenticate(freerdp *instance, char **username, char **password, char **domain)
{
    nrdpContext *c = (nrdpContext *) instance->context;
    if (!c->on_authenticate)
    {
        return TRUE;
    }
    char *user = _strdup(*username ? *username : "");
    char *pass = _strdup(*password ? *password : "");
    char *dom = _strdup(*domain ? *domain : "");
    BOOL proceed = c->on_authenticate(instance, &user, &pass, &dom) != 0;
    char **targets[3] = { username, password, domain };
    char *values[3] = { user, pass, dom };
    for (int i = 0; i < 3; i++)
    {
        free(*targets[i]);
        *targets[i] = values[i] && *values[i] ? _strdup(values[i]) : NULL;
        free(values[i]);
    }
    return proceed;
}

static int nrdp_verify_x509(freerdp *instance, const BYTE *data, size_t length,
                            const char *hostname, UINT16 port, DWORD flags)
{
    nrdpContext *c = (nrdpContext *) instance->context;
    if (!c->on_verify_x509)
    {
        return 0;
    }
    return c->on_verify_x509(instance, data, (int) length, hostname, port, flags);
}

/* ---- local toggle keys ------------------------------------------------------------------- */

/* The local Caps, Num and Scroll Lock states as RDP synchronize flags, read from the X server
   (libX11 loaded at run time, so the library does not depend on it). */
static UINT32 local_toggle_states(void)
{
    typedef void *(*open_fn)(const char *);
    typedef int (*close_fn)(void *);
    typedef unsigned long (*atom_fn)(void *, const char *, int);
    typedef int (*named_fn)(void *, unsigned long, int *, int *, void *, int *);
    UINT32 flags = 0;
    void *x11 = dlopen("libX11.so.6", RTLD_LAZY | RTLD_LOCAL);
    if (!x11)
    {
        return 0;
    }
    open_fn open_display = (open_fn) dlsym(x11, "XOpenDisplay");
    close_fn close_display = (close_fn) dlsym(x11, "XCloseDisplay");
    atom_fn intern_atom = (atom_fn) dlsym(x11, "XInternAtom");
    named_fn named_indicator = (named_fn) dlsym(x11, "XkbGetNamedIndicator");
    void *display = open_display && close_display && intern_atom && named_indicator
        ? open_display(NULL) : NULL;
    if (display)
    {
        static const struct { const char *name; UINT32 flag; } indicators[] = {
            { "Caps Lock", KBD_SYNC_CAPS_LOCK },
            { "Num Lock", KBD_SYNC_NUM_LOCK },
            { "Scroll Lock", KBD_SYNC_SCROLL_LOCK },
        };
        for (size_t i = 0; i < sizeof(indicators) / sizeof(indicators[0]); i++)
        {
            int on = 0;
            unsigned long atom = intern_atom(display, indicators[i].name, 1);
            if (atom && named_indicator(display, atom, NULL, &on, NULL, NULL) && on)
            {
                flags |= indicators[i].flag;
            }
        }
        close_display(display);
    }
    dlclose(x11);
    return flags;
}

/* ---- connect errors ---------------------------------------------------------------------- */

/* Whether a TCP connection to host:port can be opened (within 3 seconds). */
static BOOL tcp_reachable(const char *host, UINT32 port)
{
    struct addrinfo hints, *list = NULL;
    char service[16];
    memset(&hints, 0, sizeof(hints));
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof(service), "%u", port);
    if (!host || getaddrinfo(host, service, &hints, &list) != 0)
    {
        return FALSE;
    }
    BOOL reachable = FALSE;
    for (struct addrinfo *ai = list; ai && !reachable; ai = ai->ai_next)
    {
        int s = socket(ai->ai_family, ai->ai_socktype | SOCK_CLOEXEC, ai->ai_protocol);
        if (s < 0)
        {
            continue;
        }
        fcntl(s, F_SETFL, fcntl(s, F_GETFL) | O_NONBLOCK);
        if (connect(s, ai->ai_addr, ai->ai_addrlen) == 0)
        {
            reachable = TRUE;
        }
        else if (errno == EINPROGRESS)
        {
            struct pollfd fd = { s, POLLOUT, 0 };
            int error = 0;
            socklen_t length = sizeof(error);
            if (poll(&fd, 1, 3000) == 1 && getsockopt(s, SOL_SOCKET, SO_ERROR, &error, &length) == 0 &&
                error == 0)
            {
                reachable = TRUE;
            }
        }
        close(s);
    }
    freeaddrinfo(list);
    return reachable;
}

/* FreeRDP 2 reports a refused connection (its TCP connect does not notice the refusal) and a
   server that drops the connection during NLA alike, as a transport failure. These are told apart
   here from the negotiated protocol: a connect that negotiated NLA (PROTOCOL_HYBRID) and then
   failed before it was established was refused by the server's authentication; one that never
   negotiated anything, to a host and port that take no TCP connection, failed to connect. Servers
   that report why they refuse the logon (Windows) already leave a precise code
   (FREERDP_ERROR_CONNECT_LOGON_FAILURE, ..._WRONG_PASSWORD, ...), which stays. */
static void refine_connect_error(nrdpContext *c)
{
    rdpContext *context = &c->context;
    rdpSettings *settings = context->settings;
    UINT32 error = freerdp_get_last_error(context);
    if (error != FREERDP_ERROR_SUCCESS && error != FREERDP_ERROR_CONNECT_TRANSPORT_FAILED &&
        error != FREERDP_ERROR_CONNECT_UNDEFINED && error != FREERDP_ERROR_TLS_CONNECT_FAILED)
    {
        return;
    }
    UINT32 selected = freerdp_settings_get_uint32(settings, FreeRDP_SelectedProtocol);
    if (selected & (PROTOCOL_HYBRID | PROTOCOL_HYBRID_EX))
    {
        freerdp_set_last_error(context, FREERDP_ERROR_AUTHENTICATION_FAILED);
    }
    else if (selected == 0 &&
             !freerdp_settings_get_bool(settings, FreeRDP_GatewayEnabled) &&
             !tcp_reachable(freerdp_settings_get_string(settings, FreeRDP_ServerHostname),
                            freerdp_settings_get_uint32(settings, FreeRDP_ServerPort)))
    {
        freerdp_set_last_error(context, FREERDP_ERROR_CONNECT_FAILED);
    }
    else if (error == FREERDP_ERROR_SUCCESS)
    {
        freerdp_set_last_error(context, FREERDP_ERROR_CONNECT_UNDEFINED);
    }
}

/* ---- exported API ------------------------------------------------------------------------ */

static pthread_once_t addin_once = PTHREAD_ONCE_INIT;

static void register_addins(void)
{
    freerdp_register_addin_provider(freerdp_channels_load_static_addin_entry, 0);
}

EXPORT void *nrdp_create_instance(void)
{
    pthread_once(&addin_once, register_addins);
    freerdp *instance = freerdp_new();
    if (!instance)
    {
        return NULL;
    }
    instance->ContextSize = sizeof(nrdpContext);
    instance->PreConnect = nrdp_pre_connect;
    instance->PostConnect = nrdp_post_connect;
    instance->PostDisconnect = nrdp_post_disconnect;
    instance->Authenticate = nrdp_authenticate;
    instance->GatewayAuthenticate = nrdp_authenticate;
    instance->VerifyX509Certificate = nrdp_verify_x509;
    if (!freerdp_context_new(instance))
    {
        freerdp_free(instance);
        return NULL;
    }
    nrdpContext *c = (nrdpContext *) instance->context;
    pthread_mutex_init(&c->clipboard_lock, NULL);
    c->codec_level = 8;
    c->refs = 1; /* the registry's reference, dropped by nrdp_free_instance */
    rdpSettings *settings = instance->settings;
    freerdp_settings_set_bool(settings, FreeRDP_SoftwareGdi, TRUE);
    freerdp_settings_set_uint32(settings, FreeRDP_ServerPort, 3389);
    pthread_mutex_lock(&registry_lock);
    c->next = registry;
    registry = c;
    pthread_mutex_unlock(&registry_lock);
    return instance;
}

static void destroy_instance(freerdp *instance)
{
    nrdpContext *c = (nrdpContext *) instance->context;
    if (c->connected)
    {
        freerdp_disconnect(instance);
    }
    if (c->null_cursor_id)
    {
        release_cursor(c, c->null_cursor_id, c->null_cursor_data);
        c->null_cursor_id = 0;
    }
    free(c->local_text);
    pthread_mutex_destroy(&c->clipboard_lock);
    freerdp_context_free(instance);
    freerdp_free(instance);
}

/* Releases the instance (disconnecting it if needed); the pointer is invalid afterwards. */
EXPORT void nrdp_free_instance(void *handle)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    BOOL drop = FALSE;
    pthread_mutex_lock(&registry_lock);
    if (!c->released)
    {
        c->released = TRUE;
        drop = TRUE;
    }
    pthread_mutex_unlock(&registry_lock);
    if (drop)
    {
        release(c); /* the registry's reference; ACQUIRE's is dropped on return */
    }
}

EXPORT int nrdp_connect(void *handle)
{
    freerdp *instance = handle;
    ACQUIRE(instance);
    if (!c)
    {
        return 0;
    }
    freerdp_settings_set_uint32(instance->settings, FreeRDP_SelectedProtocol, 0);
    if (freerdp_connect(instance))
    {
        return 1;
    }
    refine_connect_error(c);
    return 0;
}

EXPORT int nrdp_disconnect(void *handle)
{
    freerdp *instance = handle;
    ACQUIRE(instance);
    if (!c)
    {
        return 0;
    }
    if (!c->connected)
    {
        return 1;
    }
    return freerdp_disconnect(instance) ? 1 : 0;
}

EXPORT int nrdp_get_last_error(void *handle)
{
    ACQUIRE(handle);
    return c ? (int) freerdp_get_last_error(&c->context) : 0;
}

EXPORT int nrdp_wait_for_single_object(void *handle)
{
    ACQUIRE(handle);
    if (!c)
    {
        return -1;
    }
    HANDLE handles[64];
    DWORD count = freerdp_get_event_handles(&c->context, handles, ARRAYSIZE(handles));
    if (count == 0)
    {
        return -1;
    }
    return (int) WaitForMultipleObjects(count, handles, FALSE, 100);
}

EXPORT int nrdp_check_event_handles(void *handle, void *buffer)
{
    freerdp *instance = handle;
    ACQUIRE(instance);
    if (!c || !c->connected)
    {
        return 0;
    }
    rdpGdi *gdi = c->context.gdi;
    if (buffer && gdi && buffer != gdi->primary_buffer)
    {
        /* The managed side gave another buffer of the current size. */
        EnterCriticalSection(&c->context.update->mux);
        c->buffer = buffer;
        gdi_resize_ex(gdi, (UINT32) gdi->width, (UINT32) gdi->height, buffer_stride((UINT32) gdi->width),
                      BUFFER_FORMAT, buffer, NULL);
        LeaveCriticalSection(&c->context.update->mux);
    }
    if (c->sync_toggle_pending)
    {
        c->sync_toggle_pending = FALSE;
        freerdp_input_send_synchronize_event(instance->input, local_toggle_states());
    }
    if (!freerdp_check_event_handles(&c->context) || freerdp_shall_disconnect(instance))
    {
        UINT32 error = freerdp_get_last_error(&c->context);
        if (error != FREERDP_ERROR_SUCCESS && c->on_error)
        {
            c->on_error(instance, (int) error);
        }
        return 0;
    }
    return 1;
}

EXPORT void nrdp_set_initial_buffer(void *handle, void *buffer)
{
    ACQUIRE(handle);
    if (c)
    {
        c->buffer = buffer;
    }
}

/* The home folder, and FreeRDP's configuration folder under it (certificates, known hosts). */
EXPORT void nrdp_set_paths(void *handle, const char *home)
{
    ACQUIRE(handle);
    if (!c || !home || !*home)
    {
        return;
    }
    char config[4096];
    snprintf(config, sizeof(config), "%s/.config/freerdp", home);
    freerdp_settings_set_string(c->context.settings, FreeRDP_HomePath, home);
    freerdp_settings_set_string(c->context.settings, FreeRDP_ConfigPath, config);
}

EXPORT void nrdp_set_console_mode(void *handle, int console, int restrictedAdmin)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    freerdp_settings_set_bool(c->context.settings, FreeRDP_ConsoleSession, console != 0);
    freerdp_settings_set_bool(c->context.settings, FreeRDP_RestrictedAdminModeRequired,
                              restrictedAdmin != 0);
}

EXPORT void nrdp_set_smart_sizing(void *handle, int smartSizing)
{
    ACQUIRE(handle);
    if (c)
    {
        freerdp_settings_set_bool(c->context.settings, FreeRDP_SmartSizing, smartSizing != 0);
    }
}

/* 0 lets FreeRDP detect the local layout. */
EXPORT void nrdp_set_keyboard_layout(void *handle, int layoutId)
{
    ACQUIRE(handle);
    if (c)
    {
        freerdp_settings_set_uint32(c->context.settings, FreeRDP_KeyboardLayout, (UINT32) layoutId);
    }
}

EXPORT void nrdp_set_performance_flags(void *handle, int disableWallpaper, int allowFontSmoothing,
                                       int allowDesktopComposition, int enableBitmapCache,
                                       int disableFullWindowDrag, int disableMenuAnims,
                                       int disableThemes)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    rdpSettings *settings = c->context.settings;
    freerdp_settings_set_bool(settings, FreeRDP_DisableWallpaper, disableWallpaper != 0);
    freerdp_settings_set_bool(settings, FreeRDP_AllowFontSmoothing, allowFontSmoothing != 0);
    freerdp_settings_set_bool(settings, FreeRDP_AllowDesktopComposition, allowDesktopComposition != 0);
    freerdp_settings_set_bool(settings, FreeRDP_BitmapCacheEnabled, enableBitmapCache != 0);
    freerdp_settings_set_bool(settings, FreeRDP_DisableFullWindowDrag, disableFullWindowDrag != 0);
    freerdp_settings_set_bool(settings, FreeRDP_DisableMenuAnims, disableMenuAnims != 0);
    freerdp_settings_set_bool(settings, FreeRDP_DisableThemes, disableThemes != 0);
    freerdp_performance_flags_make(settings);
}

EXPORT void nrdp_set_redirect_clipboard(void *handle, int redirect)
{
    ACQUIRE(handle);
    if (c)
    {
        freerdp_settings_set_bool(c->context.settings, FreeRDP_RedirectClipboard, redirect != 0);
    }
}

static void add_device(nrdpContext *c, const char *kind, const char *name, const char *path)
{
    char *params[3] = { (char *) kind, (char *) name, (char *) path };
    size_t count = path ? 3 : (name ? 2 : 1);
    rdpSettings *settings = c->context.settings;
    if (freerdp_client_add_device_channel(settings, count, params))
    {
        freerdp_settings_set_bool(settings, FreeRDP_DeviceRedirection, TRUE);
    }
}

EXPORT void nrdp_set_redirect_smart_cards(void *handle, int redirect)
{
    ACQUIRE(handle);
    if (!c || !redirect)
    {
        return;
    }
    freerdp_settings_set_bool(c->context.settings, FreeRDP_RedirectSmartCards, TRUE);
    add_device(c, "smartcard", NULL, NULL);
}

/* The toggle states go to the server once the session is active. */
EXPORT void nrdp_sync_toggle_keys(void *handle)
{
    ACQUIRE(handle);
    if (c)
    {
        c->sync_toggle_pending = TRUE;
    }
}

EXPORT void nrdp_set_alternate_shell(void *handle, const char *shell)
{
    ACQUIRE(handle);
    if (c)
    {
        freerdp_settings_set_string(c->context.settings, FreeRDP_AlternateShell, shell);
    }
}

EXPORT void nrdp_set_shell_working_directory(void *handle, const char *directory)
{
    ACQUIRE(handle);
    if (c)
    {
        freerdp_settings_set_string(c->context.settings, FreeRDP_ShellWorkingDirectory, directory);
    }
}

/* FreeRDP's drive channel: path "*" shares every mounted drive, "%" the home folder. */
EXPORT void nrdp_set_redirect_all_drives(void *handle, int redirect)
{
    ACQUIRE(handle);
    if (!c || !redirect)
    {
        return;
    }
    freerdp_settings_set_bool(c->context.settings, FreeRDP_RedirectDrives, TRUE);
    add_device(c, "drive", "*", NULL);
}

EXPORT void nrdp_set_redirect_home_drive(void *handle, int redirect)
{
    ACQUIRE(handle);
    if (!c || !redirect)
    {
        return;
    }
    freerdp_settings_set_bool(c->context.settings, FreeRDP_RedirectHomeDrive, TRUE);
    add_device(c, "drive", "home", "%");
}

EXPORT void nrdp_redirect_drive(void *handle, const char *name, const char *path)
{
    ACQUIRE(handle);
    if (!c || !name || !path)
    {
        return;
    }
    freerdp_settings_set_bool(c->context.settings, FreeRDP_RedirectDrives, TRUE);
    add_device(c, "drive", name, path);
}

EXPORT void nrdp_set_load_balance_info(void *handle, const char *info)
{
    ACQUIRE(handle);
    if (!c || !info)
    {
        return;
    }
    rdpSettings *settings = c->context.settings;
    free(settings->LoadBalanceInfo);
    settings->LoadBalanceInfo = (BYTE *) _strdup(info);
    settings->LoadBalanceInfoLength = settings->LoadBalanceInfo ? (UINT32) strlen(info) : 0;
}

EXPORT void nrdp_set_connection_info(void *handle, const char *host, const char *username,
                                     const char *password, const char *domain, uint32_t width,
                                     uint32_t height, uint32_t colorDepth, uint32_t port,
                                     int codecLevel)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    rdpSettings *settings = c->context.settings;
    freerdp_settings_set_string(settings, FreeRDP_ServerHostname, host);
    freerdp_settings_set_string(settings, FreeRDP_Username, username && *username ? username : NULL);
    freerdp_settings_set_string(settings, FreeRDP_Password, password && *password ? password : NULL);
    freerdp_settings_set_string(settings, FreeRDP_Domain, domain && *domain ? domain : NULL);
    c->requested_width = width;
    c->requested_height = height;
    freerdp_settings_set_uint32(settings, FreeRDP_DesktopWidth, width);
    freerdp_settings_set_uint32(settings, FreeRDP_DesktopHeight, height);
    switch (colorDepth)
    {
        case 8: case 15: case 16: case 24: case 32: break;
        default: colorDepth = 32; break;
    }
    freerdp_settings_set_uint32(settings, FreeRDP_ColorDepth, colorDepth);
    freerdp_settings_set_uint32(settings, FreeRDP_ServerPort, port ? port : 3389);

    /* Codec level: 6 bitmap updates (RDP 6), 7 RemoteFX (RDP 7), 8 graphics pipeline (RDP 8). */
    c->codec_level = codecLevel;
    BOOL gfx = codecLevel >= 8;
    BOOL rfx = codecLevel >= 7;
    freerdp_settings_set_bool(settings, FreeRDP_SupportGraphicsPipeline, gfx);
    freerdp_settings_set_bool(settings, FreeRDP_GfxProgressive, gfx);
    freerdp_settings_set_bool(settings, FreeRDP_GfxH264, gfx);
    freerdp_settings_set_bool(settings, FreeRDP_GfxAVC444, gfx);
    freerdp_settings_set_bool(settings, FreeRDP_RemoteFxCodec, rfx);
    freerdp_settings_set_bool(settings, FreeRDP_FastPathOutput, TRUE);
    freerdp_settings_set_bool(settings, FreeRDP_FrameMarkerCommandEnabled, TRUE);
    freerdp_settings_set_bool(settings, FreeRDP_SurfaceFrameMarkerEnabled, TRUE);
    freerdp_settings_set_bool(settings, FreeRDP_CompressionEnabled, TRUE);
}

/* Standard RDP security only when neither TLS nor NLA is asked for. */
EXPORT void nrdp_set_security_info(void *handle, int useTLS, int useNLA)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    rdpSettings *settings = c->context.settings;
    freerdp_settings_set_bool(settings, FreeRDP_TlsSecurity, useTLS != 0);
    freerdp_settings_set_bool(settings, FreeRDP_NlaSecurity, useNLA != 0);
    freerdp_settings_set_bool(settings, FreeRDP_RdpSecurity, !useTLS && !useNLA);
    freerdp_settings_set_bool(settings, FreeRDP_ExtSecurity, FALSE);
    freerdp_settings_set_bool(settings, FreeRDP_NegotiateSecurityLayer, TRUE);
    freerdp_settings_set_bool(settings, FreeRDP_UseRdpSecurityLayer, !useTLS && !useNLA);
}

/* Hyper-V console (VMConnect): the VM id goes in the preconnection PDU. */
EXPORT void nrdp_set_hyperv_info(void *handle, const char *preConnectionBlob)
{
    ACQUIRE(handle);
    if (!c || !preConnectionBlob)
    {
        return;
    }
    rdpSettings *settings = c->context.settings;
    freerdp_settings_set_bool(settings, FreeRDP_VmConnectMode, TRUE);
    freerdp_settings_set_bool(settings, FreeRDP_SendPreconnectionPdu, TRUE);
    freerdp_settings_set_string(settings, FreeRDP_PreconnectionBlob, preConnectionBlob);
    freerdp_settings_set_bool(settings, FreeRDP_NegotiateSecurityLayer, FALSE);
}

EXPORT void nrdp_set_gateway_settings(void *handle, const char *hostname, uint32_t port,
                                      const char *username, const char *password,
                                      const char *domain, int bypassLocal)
{
    ACQUIRE(handle);
    if (!c || !hostname || !*hostname)
    {
        return;
    }
    rdpSettings *settings = c->context.settings;
    freerdp_settings_set_bool(settings, FreeRDP_GatewayEnabled, TRUE);
    freerdp_settings_set_string(settings, FreeRDP_GatewayHostname, hostname);
    freerdp_settings_set_uint32(settings, FreeRDP_GatewayPort, port ? port : 443);
    freerdp_settings_set_string(settings, FreeRDP_GatewayUsername, username && *username ? username : NULL);
    freerdp_settings_set_string(settings, FreeRDP_GatewayPassword, password && *password ? password : NULL);
    freerdp_settings_set_string(settings, FreeRDP_GatewayDomain, domain && *domain ? domain : NULL);
    freerdp_settings_set_bool(settings, FreeRDP_GatewayUseSameCredentials, FALSE);
    freerdp_settings_set_bool(settings, FreeRDP_GatewayBypassLocal, bypassLocal != 0);
    freerdp_settings_set_uint32(settings, FreeRDP_GatewayUsageMethod,
                                bypassLocal ? TSC_PROXY_MODE_DETECT : TSC_PROXY_MODE_DIRECT);
    freerdp_settings_set_bool(settings, FreeRDP_GatewayRpcTransport, TRUE);
    freerdp_settings_set_bool(settings, FreeRDP_GatewayHttpTransport, TRUE);
}

EXPORT void nrdp_set_on_region_updated(void *handle, region_updated_cb callback)
{
    ACQUIRE(handle);
    if (c) c->on_region_updated = callback;
}

EXPORT void nrdp_set_on_authenticate(void *handle, authenticate_cb callback)
{
    ACQUIRE(handle);
    if (c) c->on_authenticate = callback;
}

EXPORT void nrdp_set_on_desktop_size_changed(void *handle, desktop_size_changed_cb callback)
{
    ACQUIRE(handle);
    if (c) c->on_desktop_size_changed = callback;
}

/* With a verifier the certificate goes to it (FreeRDP's external certificate management)
   instead of FreeRDP's known-hosts store. */
EXPORT void nrdp_set_on_verify_x509_certificate(void *handle, verify_x509_cb callback)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    c->on_verify_x509 = callback;
    freerdp_settings_set_bool(c->context.settings, FreeRDP_ExternalCertificateManagement,
                              callback != NULL);
}

EXPORT void nrdp_set_on_cursor_notifications(void *handle, new_cursor_cb newCursor,
                                             free_cursor_cb freeCursor, set_cursor_cb setCursor,
                                             default_cursor_cb defaultCursor)
{
    ACQUIRE(handle);
    if (!c)
    {
        return;
    }
    c->on_new_cursor = newCursor;
    c->on_free_cursor = freeCursor;
    c->on_set_cursor = setCursor;
    c->on_default_cursor = defaultCursor;
}

EXPORT void nrdp_set_on_clipboard_update(void *handle, clipboard_cb callback)
{
    ACQUIRE(handle);
    if (c) c->on_clipboard = callback;
}

EXPORT void nrdp_set_on_error(void *handle, error_cb callback)
{
    ACQUIRE(handle);
    if (c) c->on_error = callback;
}

EXPORT uint32_t nrdp_get_vk_from_keycode(uint32_t keycode, uint32_t type)
{
    return GetVirtualKeyCodeFromKeycode(keycode, type);
}

EXPORT uint32_t nrdp_get_scancode_from_vk(uint32_t vk, uint32_t keyboardType)
{
    return GetVirtualScanCodeFromVirtualKeyCode(vk, keyboardType);
}

/* flags: KBD_FLAGS_DOWN / KBD_FLAGS_RELEASE / KBD_FLAGS_EXTENDED; bit 0x100 of the scan code
   (KBDEXT) also marks an extended key. */
EXPORT void nrdp_send_scancode(void *handle, int flags, uint32_t scancode)
{
    freerdp *instance = handle;
    ACQUIRE(instance);
    if (!c || !c->connected)
    {
        return;
    }
    UINT16 f = (UINT16) flags;
    if (scancode & KBDEXT)
    {
        f |= KBD_FLAGS_EXTENDED;
    }
    freerdp_input_send_keyboard_event(instance->input, f, (UINT16) (scancode & 0xFF));
}

static void send_unicode_unit(freerdp *instance, UINT16 unit)
{
    freerdp_input_send_unicode_keyboard_event(instance->input, 0, unit);
    freerdp_input_send_unicode_keyboard_event(instance->input, KBD_FLAGS_RELEASE, unit);
}

EXPORT void nrdp_send_unicode(void *handle, int unicode)
{
    freerdp *instance = handle;
    ACQUIRE(instance);
    if (!c || !c->connected || unicode <= 0)
    {
        return;
    }
    uint32_t cp = (uint32_t) unicode;
    if (cp >= 0x01000000u)
    {
        cp -= 0x01000000u; /* a Unicode X keysym */
    }
    if (cp > 0x10FFFF)
    {
        return;
    }
    if (cp > 0xFFFF)
    {
        cp -= 0x10000;
        send_unicode_unit(instance, (UINT16) (0xD800 + (cp >> 10)));
        send_unicode_unit(instance, (UINT16) (0xDC00 + (cp & 0x3FF)));
    }
    else
    {
        send_unicode_unit(instance, (UINT16) cp);
    }
}

EXPORT void nrdp_send_cursor_event(void *handle, int x, int y, int flags)
{
    freerdp *instance = handle;
    ACQUIRE(instance);
    if (!c || !c->connected)
    {
        return;
    }
    rdpSettings *settings = instance->settings;
    int width = (int) freerdp_settings_get_uint32(settings, FreeRDP_DesktopWidth);
    int height = (int) freerdp_settings_get_uint32(settings, FreeRDP_DesktopHeight);
    if (x >= width) x = width - 1;
    if (y >= height) y = height - 1;
    if (x < 0) x = 0;
    if (y < 0) y = 0;
    freerdp_input_send_mouse_event(instance->input, (UINT16) flags, (UINT16) x, (UINT16) y);
}

/* text is UTF-8 (length is the managed string's UTF-16 length and is not needed). The text is
   offered to the server, which fetches it when it pastes. */
EXPORT void nrdp_send_clipboard(void *handle, const char *text, int length)
{
    ACQUIRE(handle);
    if (!c || !text)
    {
        return;
    }
    pthread_mutex_lock(&c->clipboard_lock);
    free(c->local_text);
    c->local_text = strdup(text);
    pthread_mutex_unlock(&c->clipboard_lock);
    /* Before Monitor Ready the list goes with the client's first format list. */
    if (c->connected && c->cliprdr && c->clipboard_ready)
    {
        send_client_format_list(c);
    }
}
