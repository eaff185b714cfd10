/*
 * Stand-in for the maker's native VNC / Apple Remote Desktop library (lib/libDaldevelVnc.so),
 * which only the maker ships: it hands the work on to Debian's libvncclient (libvncserver-dev).
 * It exports every entry point that ARDNativeAPI.cs (Daldevel.NativeSessions) declares, under the
 * same names (the "freenvc_" spellings included), with the same C ABI:
 *
 *  - every function is cdecl; a managed bool is a 4-byte int, a managed string a UTF-8 char*
 *    that is only valid during the call (it is copied here);
 *  - freevnc_context_new returns the context pointer that every other call, and every callback,
 *    carries; freevnc_disconnect closes the connection and releases the context;
 *  - the frame buffer that the managed side reads is its own memory (UnmanagedMemoryBuffer),
 *    handed in with freevnc_set_display_buffer before each freevnc_check_event_handles; it holds
 *    width * height pixels of 4 bytes, rows of width * 4 bytes, in the byte order B, G, R, A with
 *    A = 0xFF (a little-endian 0xAARRGGBB word, Cairo's ARGB32/RGB24 layout);
 *  - the managed update thread runs the message loop: freevnc_waitforsingleobject blocks until the
 *    server sent something or freevnc_request_framebuffer_update woke it, then
 *    freevnc_check_event_handles reads and decodes the waiting messages, copies the changed
 *    rectangles into the display buffer and raises the callbacks; it returns < 0 once the
 *    connection is gone;
 *  - freevnc_connect returns 0, or one of the negative FREEVNC_ERROR_* codes below, so that a
 *    closed port, a wrong password, a failed handshake and a cancel can be told apart.
 *
 * libvncclient has none of Apple's own protocol extensions (display list, session select,
 * curtain message, desktop switch), so in ARD mode the display information handed to the
 * display-info callback is built from the frame buffer size, and the session-select settings are
 * kept but not sent. Apple's authentication (security type 30, user name and password) is
 * libvncclient's rfbARD.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#include <gnutls/gnutls.h>
#include <rfb/rfbclient.h>

#define EXPORT __attribute__((visibility("default")))

/* Results of freevnc_connect and freevnc_check_event_handles (0 or more is success). */
#define FREEVNC_OK 0
#define FREEVNC_ERROR_INVALID -1      /* unknown context or bad argument */
#define FREEVNC_ERROR_CONNECT -2      /* TCP connection refused, unreachable or timed out */
#define FREEVNC_ERROR_AUTH -3         /* the server refused the password or user name */
#define FREEVNC_ERROR_PROTOCOL -4     /* handshake failed: not RFB, no common security type, ... */
#define FREEVNC_ERROR_CANCELLED -5    /* freevnc_cancel_connection was called */
#define FREEVNC_ERROR_DNS -6          /* the host name does not resolve */
#define FREEVNC_ERROR_MEMORY -7       /* the frame buffer could not be allocated */
#define FREEVNC_ERROR_CLOSED -8       /* the connection was lost or closed */
#define FREEVNC_ERROR_UNSUPPORTED -9  /* the request has no equivalent in libvncclient */

/* VNCSession's connection modes. */
#define CONNECTION_MODE_VNC 1
#define CONNECTION_MODE_ARD 2

/* Security types that ARDControl passes (RFB numbers, plus its ARD variants). */
#define SECURITY_ARD 30
#define SECURITY_ARD_OBSERVE 31
#define SECURITY_ARD_ASK 32
#define SECURITY_ULTRA 17
#define SECURITY_MSLOGON 113

#define CONNECT_TIMEOUT_MS 15000
#define READ_TIMEOUT_S 30
#define MAX_DISPLAYS 25

/* The "updateRect" argument of the display callbacks. */
typedef struct
{
    int32_t x;
    int32_t y;
    int32_t width;
    int32_t height;
} freevnc_rect;

/* Display2 and DisplayInfo2 of RDPSession.cs / RDPSession.2.cs, Pack = 1 (PixelFormat is an
   sbyte enum): 41 and 1045 bytes. */
#pragma pack(push, 1)
typedef struct
{
    double backingScaleFactor;
    double displayScaleFactor;
    uint32_t displayId;
    int16_t displayTop;
    int16_t displayLeft;
    int16_t displayBottom;
    int16_t displayRight;
    int16_t backingTop;
    int16_t backingLeft;
    int16_t backingBottom;
    int16_t backingRight;
    uint32_t displayFlags;
    int8_t pixelFormat;
} freevnc_display2;

typedef struct
{
    uint16_t version;
    uint16_t globalDisplayWidth;
    uint16_t globalDisplayHeight;
    uint16_t globalBackingWidth;
    uint16_t globalBackingHeight;
    int32_t displayId;
    uint32_t displayFlags;
    uint16_t numberOfDisplays;
    freevnc_display2 displays[MAX_DISPLAYS];
} freevnc_display_info2;
#pragma pack(pop)

_Static_assert(sizeof(freevnc_display2) == 41, "Display2 must be 41 bytes");
_Static_assert(sizeof(freevnc_display_info2) == 20 + 25 * 41, "DisplayInfo2 must be 1045 bytes");

#define DISPLAY_FLAG_PRIMARY 1
#define WND_PF_32BPP 32

typedef uint32_t (*display_info2_cb)(void *context, freevnc_rect *updateRect,
                                     freevnc_display_info2 *displayInfo2);
typedef void (*region_updated_cb)(void *context, int x, int y, int width, int height);
typedef void (*server_clipboard_cb)(void *context, const char *text, int length);
typedef void (*display_change_cb)(void *context, freevnc_rect *updateRect);
typedef int (*verify_certificate_cb)(void *context, const void *data, int size);

typedef struct freevnc_context
{
    struct freevnc_context *next; /* registry of live contexts */
    int refs;
    int released;

    rfbClient *client;
    pthread_mutex_t send_lock; /* one writer at a time on the socket */
    int wake[2];               /* pipe: wakes freevnc_waitforsingleobject and a pending connect */
    volatile int cancelled;
    volatile int connected;
    int sock;                  /* the connected socket, or -1 */

    char *host;
    int port;
    char *username;
    char *password;
    int force_vnc;
    char *proxy_host;

    int connection_mode;
    uint32_t quality_mode;
    uint32_t security_type;
    uint32_t preferred_encoding;
    int encoding_set;
    uint32_t session_select_type;
    int session_visible;
    char *session_message;

    display_info2_cb on_display_info;
    region_updated_cb on_region_updated;
    server_clipboard_cb on_server_clipboard;   /* ARD mode */
    server_clipboard_cb on_server_cut_text;    /* VNC mode */
    display_change_cb on_display_change;
    verify_certificate_cb on_verify_certificate;

    /* The buffer the managed side reads, and the size it was handed in for. */
    uint8_t *display;
    uint8_t *stale_display;    /* the buffer handed in before the last resize: too small now */
    int display_width;
    int display_height;
    int full_copy_pending;
    int resize_pending;        /* the frame buffer changed size during the last messages */
    int display_info_pending;  /* ARD mode: the display info must be (re)announced */
    uint32_t selected_display;
    int auth_requested;        /* GetPassword / GetCredential was asked during the handshake */

    char *last_clipboard;      /* last server cut text, UTF-8 */
    int last_clipboard_length;
    char encodings[128];       /* libvncclient's encodings string points here */
} freevnc_context;

static pthread_mutex_t registry_lock = PTHREAD_MUTEX_INITIALIZER;
static freevnc_context *registry;
static int client_data_tag;

/* ---- logging ---------------------------------------------------------------------------- */

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
static FILE *log_file;
static __thread char last_log[512];

static void log_write(const char *level, const char *format, va_list args)
{
    char line[1024];
    vsnprintf(line, sizeof(line), format, args);
    size_t length = strlen(line);
    while (length > 0 && (line[length - 1] == '\n' || line[length - 1] == '\r'))
    {
        line[--length] = '\0';
    }
    snprintf(last_log, sizeof(last_log), "%s", line);

    pthread_mutex_lock(&log_lock);
    FILE *out = log_file ? log_file : stderr;
    time_t now = time(NULL);
    struct tm tm;
    char stamp[32];
    localtime_r(&now, &tm);
    strftime(stamp, sizeof(stamp), "%Y-%m-%d %H:%M:%S", &tm);
    fprintf(out, "%s [vnc] %s %s\n", stamp, level, line);
    fflush(out);
    pthread_mutex_unlock(&log_lock);
}

static void log_info(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    log_write("INFO", format, args);
    va_end(args);
}

static void log_error(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    log_write("ERROR", format, args);
    va_end(args);
}

static void install_loggers(void)
{
    rfbClientLog = log_info;
    rfbClientErr = log_error;
}

/* ---- context registry --------------------------------------------------------------------- */

/* Returns the context with a reference taken, or NULL when the pointer is not a live context
   (for example one that freevnc_disconnect already released). */
static freevnc_context *ctx_get(void *handle)
{
    freevnc_context *found = NULL;
    pthread_mutex_lock(&registry_lock);
    for (freevnc_context *c = registry; c; c = c->next)
    {
        if (c == handle && !c->released)
        {
            c->refs++;
            found = c;
            break;
        }
    }
    pthread_mutex_unlock(&registry_lock);
    return found;
}

static void ctx_destroy(freevnc_context *c)
{
    if (c->client)
    {
        free(c->client->frameBuffer);
        c->client->frameBuffer = NULL;
        rfbClientCleanup(c->client); /* closes the socket */
    }
    else if (c->sock >= 0)
    {
        close(c->sock);
    }
    close(c->wake[0]);
    close(c->wake[1]);
    pthread_mutex_destroy(&c->send_lock);
    free(c->host);
    free(c->username);
    free(c->password);
    free(c->proxy_host);
    free(c->session_message);
    free(c->last_clipboard);
    free(c);
}

static void ctx_put(freevnc_context *c)
{
    int destroy = 0;
    pthread_mutex_lock(&registry_lock);
    if (--c->refs == 0)
    {
        freevnc_context **link = &registry;
        while (*link && *link != c)
        {
            link = &(*link)->next;
        }
        if (*link)
        {
            *link = c->next;
        }
        destroy = 1;
    }
    pthread_mutex_unlock(&registry_lock);
    if (destroy)
    {
        ctx_destroy(c);
    }
}

static void wake_up(freevnc_context *c)
{
    char byte = 1;
    ssize_t ignored = write(c->wake[1], &byte, 1);
    (void) ignored;
}

static void drain_wake(freevnc_context *c)
{
    char buffer[64];
    while (read(c->wake[0], buffer, sizeof(buffer)) > 0)
    {
    }
}

static char *dup_or_null(const char *s)
{
    return s && *s ? strdup(s) : NULL;
}

static void replace_string(char **field, const char *value)
{
    free(*field);
    *field = dup_or_null(value);
}

/* ---- frame buffer ------------------------------------------------------------------------ */

/* Copies a rectangle of libvncclient's frame buffer into the managed display buffer, setting
   the alpha byte so the pixels are opaque in an ARGB32 surface. */
static void copy_to_display(freevnc_context *c, int x, int y, int w, int h)
{
    rfbClient *client = c->client;
    if (!c->display || !client->frameBuffer ||
        c->display_width != client->width || c->display_height != client->height)
    {
        return;
    }
    int stride = client->width * 4;
    for (int row = y; row < y + h; row++)
    {
        const uint32_t *src = (const uint32_t *) (client->frameBuffer + row * stride) + x;
        uint32_t *dst = (uint32_t *) (c->display + row * stride) + x;
        for (int col = 0; col < w; col++)
        {
            dst[col] = src[col] | 0xFF000000u;
        }
    }
}

static int clip_rect(rfbClient *client, int *x, int *y, int *w, int *h)
{
    if (*x < 0) { *w += *x; *x = 0; }
    if (*y < 0) { *h += *y; *y = 0; }
    if (*x + *w > client->width) { *w = client->width - *x; }
    if (*y + *h > client->height) { *h = client->height - *y; }
    return *w > 0 && *h > 0;
}

static rfbBool on_malloc_frame_buffer(rfbClient *client)
{
    freevnc_context *c = rfbClientGetClientData(client, &client_data_tag);
    size_t size = (size_t) client->width * client->height * 4;
    uint8_t *buffer = calloc(size ? size : 4, 1);
    if (!buffer)
    {
        log_error("cannot allocate a %dx%d frame buffer", client->width, client->height);
        return FALSE;
    }
    int had_buffer = client->frameBuffer != NULL;
    free(client->frameBuffer);
    client->frameBuffer = buffer;
    if (had_buffer && c)
    {
        /* The managed buffer no longer fits; it is dropped until freevnc_set_display_buffer
           hands in another one, allocated for the new size. */
        if (c->display)
        {
            c->stale_display = c->display;
        }
        c->display = NULL;
        c->resize_pending = 1;
        c->display_info_pending = 1;
        log_info("frame buffer resized to %dx%d", client->width, client->height);
    }
    return TRUE;
}

static void on_frame_buffer_update(rfbClient *client, int x, int y, int w, int h)
{
    freevnc_context *c = rfbClientGetClientData(client, &client_data_tag);
    if (!c || !clip_rect(client, &x, &y, &w, &h))
    {
        return;
    }
    if (!c->display)
    {
        c->full_copy_pending = 1;
        return;
    }
    copy_to_display(c, x, y, w, h);
    if (c->on_region_updated)
    {
        c->on_region_updated(c, x, y, w, h);
    }
}

/* ---- clipboard --------------------------------------------------------------------------- */

/* RFB cut text is ISO 8859-1; the managed side reads UTF-8 (Marshal.PtrToStringAuto on Mono). */
static void on_cut_text(rfbClient *client, const char *text, int length)
{
    freevnc_context *c = rfbClientGetClientData(client, &client_data_tag);
    if (!c || length < 0)
    {
        return;
    }
    char *utf8 = malloc((size_t) length * 2 + 1);
    if (!utf8)
    {
        return;
    }
    int n = 0;
    for (int i = 0; i < length; i++)
    {
        unsigned char ch = (unsigned char) text[i];
        if (ch < 0x80)
        {
            utf8[n++] = (char) ch;
        }
        else
        {
            utf8[n++] = (char) (0xC0 | (ch >> 6));
            utf8[n++] = (char) (0x80 | (ch & 0x3F));
        }
    }
    utf8[n] = '\0';
    free(c->last_clipboard);
    c->last_clipboard = utf8;
    c->last_clipboard_length = n;

    server_clipboard_cb cb = c->connection_mode == CONNECTION_MODE_ARD
        ? c->on_server_clipboard : c->on_server_cut_text;
    if (cb)
    {
        cb(c, utf8, n);
    }
}

/* Decodes one UTF-8 sequence; returns the code point (0xFFFD for a bad one) and advances. */
static uint32_t utf8_next(const unsigned char **p)
{
    const unsigned char *s = *p;
    uint32_t cp;
    int extra;
    if (s[0] < 0x80) { cp = s[0]; extra = 0; }
    else if ((s[0] & 0xE0) == 0xC0) { cp = s[0] & 0x1F; extra = 1; }
    else if ((s[0] & 0xF0) == 0xE0) { cp = s[0] & 0x0F; extra = 2; }
    else if ((s[0] & 0xF8) == 0xF0) { cp = s[0] & 0x07; extra = 3; }
    else { *p = s + 1; return 0xFFFD; }
    for (int i = 1; i <= extra; i++)
    {
        if ((s[i] & 0xC0) != 0x80)
        {
            *p = s + i;
            return 0xFFFD;
        }
        cp = (cp << 6) | (s[i] & 0x3F);
    }
    *p = s + extra + 1;
    return cp;
}

/* ---- authentication ---------------------------------------------------------------------- */

static char *on_get_password(rfbClient *client)
{
    freevnc_context *c = rfbClientGetClientData(client, &client_data_tag);
    c->auth_requested = 1;
    /* libvncclient frees the returned string. */
    return strdup(c->password ? c->password : "");
}

static rfbCredential *on_get_credential(rfbClient *client, int type)
{
    freevnc_context *c = rfbClientGetClientData(client, &client_data_tag);
    c->auth_requested = 1;
    if (type != rfbCredentialTypeUser)
    {
        /* X509 (VeNCrypt with certificates) needs CA files, which the API does not carry. */
        log_error("the server asks for X509 credentials, which this library cannot provide");
        return NULL;
    }
    rfbCredential *credential = calloc(1, sizeof(rfbCredential));
    if (!credential)
    {
        return NULL;
    }
    /* libvncclient frees the strings and the structure. */
    credential->userCredential.username = strdup(c->username ? c->username : "");
    credential->userCredential.password = strdup(c->password ? c->password : "");
    return credential;
}

/* The security types offered to the server, from the configured type. An empty list keeps
   libvncclient's own list of everything it supports. */
static int security_schemes(freevnc_context *c, uint32_t *schemes)
{
    int ard_allowed = !c->force_vnc && c->username != NULL;
    int n = 0;
    switch (c->security_type)
    {
        case SECURITY_ARD:
        case SECURITY_ARD_OBSERVE:
        case SECURITY_ARD_ASK:
            if (ard_allowed)
            {
                schemes[n++] = rfbARD;
                break;
            }
            /* No user name: VNC password authentication. */
            /* fall through */
        case rfbVncAuth:
            schemes[n++] = rfbVncAuth;
            schemes[n++] = rfbVeNCrypt;
            schemes[n++] = rfbTLS;
            schemes[n++] = rfbNoAuth;
            break;
        case SECURITY_MSLOGON:
            schemes[n++] = rfbUltraMSLogonII;
            schemes[n++] = rfbMSLogon;
            break;
        case SECURITY_ULTRA:
            schemes[n++] = rfbUltra;
            schemes[n++] = rfbVncAuth;
            schemes[n++] = rfbNoAuth;
            break;
        case rfbNoAuth:
            schemes[n++] = rfbNoAuth;
            break;
        default:
            if (!ard_allowed)
            {
                /* Everything libvncclient knows except ARD, which needs a user name. */
                schemes[n++] = rfbNoAuth;
                schemes[n++] = rfbVncAuth;
                schemes[n++] = rfbVeNCrypt;
                schemes[n++] = rfbTLS;
                schemes[n++] = rfbUltraMSLogonII;
                schemes[n++] = rfbMSLogon;
            }
            break;
    }
    return n;
}

static const char *encoding_name(uint32_t encoding)
{
    switch (encoding)
    {
        case rfbEncodingRaw: return "raw";
        case rfbEncodingCopyRect: return "copyrect";
        case rfbEncodingHextile: return "hextile";
        case rfbEncodingZlib: return "zlib";
        case rfbEncodingTight: return "tight";
        case rfbEncodingUltra: return "ultra";
        case rfbEncodingZRLE: return "zrle";
        default: return NULL;
    }
}

/* Builds libvncclient's encodings string with the preferred encoding first. */
static void apply_encodings(freevnc_context *c)
{
    static const char *defaults[] = { "tight", "zrle", "ultra", "copyrect", "hextile", "zlib",
                                      "corre", "rre", "raw" };
    char *encodings = c->encodings;
    const char *preferred = c->encoding_set ? encoding_name(c->preferred_encoding) : NULL;
    encodings[0] = '\0';
    if (preferred)
    {
        strcat(encodings, preferred);
    }
    for (size_t i = 0; i < sizeof(defaults) / sizeof(defaults[0]); i++)
    {
        if (preferred && strcmp(preferred, defaults[i]) == 0)
        {
            continue;
        }
        if (encodings[0])
        {
            strcat(encodings, " ");
        }
        strcat(encodings, defaults[i]);
    }
    c->client->appData.encodingsString = encodings;
}

/* ARD quality modes (1 low .. 4 full) as JPEG quality and zlib compression levels. */
static void apply_quality(freevnc_context *c)
{
    AppData *app = &c->client->appData;
    switch (c->quality_mode)
    {
        case 1: app->enableJPEG = TRUE; app->qualityLevel = 2; app->compressLevel = 9; break;
        case 2: app->enableJPEG = TRUE; app->qualityLevel = 5; app->compressLevel = 6; break;
        case 3: app->enableJPEG = TRUE; app->qualityLevel = 8; app->compressLevel = 3; break;
        case 4: app->enableJPEG = FALSE; app->qualityLevel = 9; app->compressLevel = 1; break;
        default: break;
    }
}

/* ---- TCP connection ---------------------------------------------------------------------- */

static int tcp_connect(freevnc_context *c, const char *host, int port, int *out)
{
    struct addrinfo hints, *list = NULL;
    char service[16];
    memset(&hints, 0, sizeof(hints));
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof(service), "%d", port);
    int rc = getaddrinfo(host, service, &hints, &list);
    if (rc != 0)
    {
        log_error("cannot resolve %s: %s", host, gai_strerror(rc));
        return FREEVNC_ERROR_DNS;
    }

    int result = FREEVNC_ERROR_CONNECT;
    int last_errno = 0;
    for (struct addrinfo *ai = list; ai; ai = ai->ai_next)
    {
        int s = socket(ai->ai_family, ai->ai_socktype | SOCK_CLOEXEC, ai->ai_protocol);
        if (s < 0)
        {
            last_errno = errno;
            continue;
        }
        fcntl(s, F_SETFL, fcntl(s, F_GETFL) | O_NONBLOCK);
        if (connect(s, ai->ai_addr, ai->ai_addrlen) < 0 && errno != EINPROGRESS)
        {
            last_errno = errno;
            close(s);
            continue;
        }
        struct pollfd fds[2] = { { s, POLLOUT, 0 }, { c->wake[0], POLLIN, 0 } };
        int n;
        do
        {
            n = poll(fds, 2, CONNECT_TIMEOUT_MS);
        } while (n < 0 && errno == EINTR);
        if (c->cancelled)
        {
            close(s);
            result = FREEVNC_ERROR_CANCELLED;
            break;
        }
        if (n == 0)
        {
            last_errno = ETIMEDOUT;
            close(s);
            continue;
        }
        int error = 0;
        socklen_t length = sizeof(error);
        getsockopt(s, SOL_SOCKET, SO_ERROR, &error, &length);
        if (error != 0)
        {
            last_errno = error;
            close(s);
            continue;
        }
        int one = 1;
        setsockopt(s, IPPROTO_TCP, TCP_NODELAY, &one, sizeof(one));
        *out = s;
        result = FREEVNC_OK;
        break;
    }
    freeaddrinfo(list);
    if (result == FREEVNC_ERROR_CONNECT)
    {
        log_error("cannot connect to %s:%d: %s", host, port, strerror(last_errno));
    }
    return result;
}

/* Connects through a VNC repeater: the repeater sends its protocol version and then takes the
   250-byte "host:port" of the destination (as libvncclient's ConnectToRFBRepeater does). */
static int repeater_handshake(freevnc_context *c)
{
    char version[sz_rfbProtocolVersionMsg + 1];
    int major, minor;
    if (!ReadFromRFBServer(c->client, version, sz_rfbProtocolVersionMsg))
    {
        return FREEVNC_ERROR_PROTOCOL;
    }
    version[sz_rfbProtocolVersionMsg] = '\0';
    if (sscanf(version, rfbProtocolVersionFormat, &major, &minor) != 2)
    {
        log_error("%s is not a VNC repeater", c->proxy_host);
        return FREEVNC_ERROR_PROTOCOL;
    }
    char destination[250];
    memset(destination, 0, sizeof(destination));
    snprintf(destination, sizeof(destination), "%s:%d", c->host, c->port);
    if (!WriteToRFBServer(c->client, destination, sizeof(destination)))
    {
        return FREEVNC_ERROR_PROTOCOL;
    }
    return FREEVNC_OK;
}

static int tls_pending(rfbClient *client)
{
    return client->tlsSession &&
        gnutls_record_check_pending((gnutls_session_t) client->tlsSession) > 0;
}

/* ---- exported API ------------------------------------------------------------------------ */

EXPORT void *freevnc_context_new(const char *host, int port, const char *username,
                                 const char *password, int forceVNC)
{
    install_loggers();
    freevnc_context *c = calloc(1, sizeof(freevnc_context));
    if (!c)
    {
        return NULL;
    }
    if (pipe2(c->wake, O_NONBLOCK | O_CLOEXEC) < 0)
    {
        free(c);
        return NULL;
    }
    pthread_mutex_init(&c->send_lock, NULL);
    c->sock = -1;
    c->host = dup_or_null(host);
    c->port = port > 0 ? port : 5900;
    c->username = dup_or_null(username);
    c->password = password ? strdup(password) : NULL;
    c->force_vnc = forceVNC != 0;
    c->connection_mode = CONNECTION_MODE_VNC;
    c->session_visible = 1;
    c->refs = 1; /* the registry's reference, dropped by freevnc_disconnect */

    pthread_mutex_lock(&registry_lock);
    c->next = registry;
    registry = c;
    pthread_mutex_unlock(&registry_lock);
    return c;
}

EXPORT int freevnc_connect(void *context)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return FREEVNC_ERROR_INVALID;
    }
    if (!c->host || c->client)
    {
        ctx_put(c);
        return FREEVNC_ERROR_INVALID;
    }

    /* 8 bits per sample, 3 samples, 4 bytes per pixel, laid out as B, G, R, X in memory. */
    rfbClient *client = rfbGetClient(8, 3, 4);
    if (!client)
    {
        ctx_put(c);
        return FREEVNC_ERROR_MEMORY;
    }
    client->format.redShift = 16;
    client->format.greenShift = 8;
    client->format.blueShift = 0;
    client->format.bigEndian = FALSE;
    client->canHandleNewFBSize = TRUE;
    client->MallocFrameBuffer = on_malloc_frame_buffer;
    client->GotFrameBufferUpdate = on_frame_buffer_update;
    client->GotXCutText = on_cut_text;
    client->GetPassword = on_get_password;
    client->GetCredential = on_get_credential;
    client->connectTimeout = CONNECT_TIMEOUT_MS / 1000;
    client->readTimeout = READ_TIMEOUT_S;
    client->programName = "Daldevel";
    rfbClientSetClientData(client, &client_data_tag, c);
    c->client = client;
    apply_encodings(c);
    apply_quality(c);

    uint32_t schemes[8];
    int count = security_schemes(c, schemes);
    if (count > 0)
    {
        SetClientAuthSchemes(client, schemes, count);
    }

    const char *target = c->host;
    int target_port = c->port;
    char proxy[256];
    if (c->proxy_host)
    {
        snprintf(proxy, sizeof(proxy), "%s", c->proxy_host);
        target_port = 5900;
        char *colon = strrchr(proxy, ':');
        if (colon && strchr(proxy, ':') == colon)
        {
            *colon = '\0';
            target_port = atoi(colon + 1);
        }
        target = proxy;
    }

    int sock = -1;
    int result = tcp_connect(c, target, target_port, &sock);
    if (result == FREEVNC_OK)
    {
        c->sock = sock;
        client->sock = sock;
        free(client->serverHost);
        client->serverHost = strdup(c->host);
        client->serverPort = c->port;
        if (c->proxy_host)
        {
            result = repeater_handshake(c);
        }
    }

    if (result == FREEVNC_OK)
    {
        c->auth_requested = 0;
        last_log[0] = '\0';
        if (!InitialiseRFBConnection(client))
        {
            if (c->cancelled)
            {
                result = FREEVNC_ERROR_CANCELLED;
            }
            else if (c->auth_requested || (strcasestr(last_log, "auth") && strcasestr(last_log, "fail")))
            {
                result = FREEVNC_ERROR_AUTH;
            }
            else
            {
                result = FREEVNC_ERROR_PROTOCOL;
            }
            log_error("handshake with %s:%d failed (%s): %s", c->host, c->port,
                      result == FREEVNC_ERROR_AUTH ? "authentication" : "protocol", last_log);
        }
    }

    if (result == FREEVNC_OK)
    {
        client->width = client->si.framebufferWidth;
        client->height = client->si.framebufferHeight;
        /* The area libvncclient's incremental update requests ask for. */
        client->updateRect.x = 0;
        client->updateRect.y = 0;
        client->updateRect.w = client->width;
        client->updateRect.h = client->height;
        if (!client->MallocFrameBuffer(client))
        {
            result = FREEVNC_ERROR_MEMORY;
        }
        else if (!SetFormatAndEncodings(client) ||
                 !SendFramebufferUpdateRequest(client, 0, 0, client->width, client->height, FALSE))
        {
            result = c->cancelled ? FREEVNC_ERROR_CANCELLED : FREEVNC_ERROR_CLOSED;
        }
    }

    if (result == FREEVNC_OK && c->cancelled)
    {
        result = FREEVNC_ERROR_CANCELLED;
    }

    if (result == FREEVNC_OK)
    {
        c->connected = 1;
        c->full_copy_pending = 1;
        c->display_info_pending = c->connection_mode == CONNECTION_MODE_ARD;
        log_info("connected to %s:%d (%dx%d, security type %u%s)", c->host, c->port,
                 client->width, client->height, client->authScheme,
                 client->authScheme == rfbARD ? ", Apple Remote Desktop" : "");
        if (c->connection_mode == CONNECTION_MODE_ARD)
        {
            log_info("ARD session select type %u and visibility %d are kept but not sent: "
                     "libvncclient has no Apple session messages",
                     c->session_select_type, c->session_visible);
        }
    }
    drain_wake(c);
    ctx_put(c);
    return result;
}

EXPORT int freevnc_cancel_connection(void *context)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return FREEVNC_ERROR_INVALID;
    }
    c->cancelled = 1;
    wake_up(c);
    if (!c->connected && c->sock >= 0)
    {
        /* Ends a handshake blocked on the socket. */
        shutdown(c->sock, SHUT_RDWR);
    }
    ctx_put(c);
    return FREEVNC_OK;
}

/* Closes the connection and releases the context; the pointer is invalid afterwards (later calls
   with it are ignored). */
EXPORT int freevnc_disconnect(void *context)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return FREEVNC_ERROR_INVALID;
    }
    int release = 0;
    pthread_mutex_lock(&registry_lock);
    if (!c->released)
    {
        c->released = 1;
        release = 1;
    }
    pthread_mutex_unlock(&registry_lock);
    c->connected = 0;
    if (c->sock >= 0)
    {
        shutdown(c->sock, SHUT_RDWR);
    }
    wake_up(c);
    if (release)
    {
        log_info("disconnected from %s:%d", c->host ? c->host : "?", c->port);
        ctx_put(c); /* the registry's reference */
    }
    ctx_put(c);
    return FREEVNC_OK;
}

EXPORT void freevnc_waitforsingleobject(void *context)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    if (c->connected && c->client->buffered == 0 && !tls_pending(c->client))
    {
        struct pollfd fds[2] = { { c->sock, POLLIN, 0 }, { c->wake[0], POLLIN, 0 } };
        int n;
        do
        {
            n = poll(fds, 2, 1000);
        } while (n < 0 && errno == EINTR);
    }
    ctx_put(c);
}

static long elapsed_ms(const struct timespec *start)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - start->tv_sec) * 1000 + (now.tv_nsec - start->tv_nsec) / 1000000;
}

static void announce_display(freevnc_context *c)
{
    rfbClient *client = c->client;
    freevnc_rect rect = { 0, 0, client->width, client->height };
    if (c->connection_mode == CONNECTION_MODE_ARD)
    {
        if (!c->on_display_info)
        {
            return;
        }
        /* libvncclient sees one frame buffer; it is announced as the one, primary display. */
        freevnc_display_info2 info;
        memset(&info, 0, sizeof(info));
        info.version = 1;
        info.globalDisplayWidth = info.globalBackingWidth = (uint16_t) client->width;
        info.globalDisplayHeight = info.globalBackingHeight = (uint16_t) client->height;
        info.displayId = 1;
        info.displayFlags = DISPLAY_FLAG_PRIMARY;
        info.numberOfDisplays = 1;
        freevnc_display2 *d = &info.displays[0];
        d->backingScaleFactor = 1.0;
        d->displayScaleFactor = 1.0;
        d->displayId = 1;
        d->displayRight = d->backingRight = (int16_t) client->width;
        d->displayBottom = d->backingBottom = (int16_t) client->height;
        d->displayFlags = DISPLAY_FLAG_PRIMARY;
        d->pixelFormat = WND_PF_32BPP;
        c->selected_display = c->on_display_info(c, &rect, &info);
    }
    else if (c->on_display_change)
    {
        c->on_display_change(c, &rect);
    }
}

EXPORT int freevnc_check_event_handles(void *context)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return FREEVNC_ERROR_INVALID;
    }
    if (!c->connected)
    {
        ctx_put(c);
        return FREEVNC_ERROR_CLOSED;
    }
    rfbClient *client = c->client;
    drain_wake(c);

    if (c->display_info_pending && c->connection_mode == CONNECTION_MODE_ARD && !c->resize_pending)
    {
        c->display_info_pending = 0;
        announce_display(c);
    }
    if (c->full_copy_pending && c->display)
    {
        c->full_copy_pending = 0;
        copy_to_display(c, 0, 0, client->width, client->height);
        if (c->on_region_updated)
        {
            c->on_region_updated(c, 0, 0, client->width, client->height);
        }
    }

    struct timespec start;
    clock_gettime(CLOCK_MONOTONIC, &start);
    int handled = 0;
    int result = 0;
    while (handled < 64 && elapsed_ms(&start) < 50 && !c->resize_pending)
    {
        int ready = client->buffered > 0 || tls_pending(client);
        if (!ready)
        {
            struct pollfd fd = { c->sock, POLLIN, 0 };
            ready = poll(&fd, 1, 0) > 0;
        }
        if (!ready)
        {
            break;
        }
        if (!HandleRFBServerMessage(client))
        {
            c->connected = 0;
            log_error("connection to %s:%d closed: %s", c->host, c->port, last_log);
            result = FREEVNC_ERROR_CLOSED;
            break;
        }
        handled++;
    }

    if (c->resize_pending && result == 0)
    {
        c->resize_pending = 0;
        c->display_info_pending = 0;
        c->full_copy_pending = 1;
        announce_display(c);
    }
    ctx_put(c);
    return result < 0 ? result : handled;
}

EXPORT int freevnc_set_display_buffer(void *context, void *buffer)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return FREEVNC_ERROR_INVALID;
    }
    if (!c->client)
    {
        ctx_put(c);
        return FREEVNC_ERROR_CLOSED;
    }
    if (buffer != NULL && buffer == c->stale_display)
    {
        /* Still the buffer of the old size: nothing is written until the new one comes. */
    }
    else if (buffer != c->display || c->display_width != c->client->width ||
             c->display_height != c->client->height)
    {
        c->stale_display = NULL;
        /* A new buffer (the first one, or one of a new size) gets the whole picture. */
        c->display = buffer;
        c->display_width = c->client->width;
        c->display_height = c->client->height;
        c->full_copy_pending = buffer != NULL;
    }
    ctx_put(c);
    return FREEVNC_OK;
}

EXPORT uint32_t freevnc_get_server_width(void *context)
{
    freevnc_context *c = ctx_get(context);
    uint32_t width = c && c->client ? (uint32_t) c->client->width : 0;
    if (c) ctx_put(c);
    return width;
}

EXPORT uint32_t freevnc_get_server_height(void *context)
{
    freevnc_context *c = ctx_get(context);
    uint32_t height = c && c->client ? (uint32_t) c->client->height : 0;
    if (c) ctx_put(c);
    return height;
}

EXPORT int freevnc_get_apple_remote_desktop(void *context)
{
    freevnc_context *c = ctx_get(context);
    int ard = 0;
    if (c && c->client && c->connected)
    {
        /* Apple's servers speak RFB 3.889 and offer security type 30. */
        ard = c->client->authScheme == rfbARD || (c->client->major == 3 && c->client->minor == 889);
    }
    if (c) ctx_put(c);
    return ard;
}

EXPORT int freevnc_is_remote_sizing_supported(void *context)
{
    freevnc_context *c = ctx_get(context);
    int supported = 0;
    if (c && c->client && c->connected)
    {
        /* Known once the server has sent an ExtendedDesktopSize rectangle. */
        supported = c->client->screen.width != 0 || c->client->screen.height != 0;
    }
    if (c) ctx_put(c);
    return supported;
}

EXPORT void freevnc_request_framebuffer_update(void *context, int incremental)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    if (c->connected)
    {
        pthread_mutex_lock(&c->send_lock);
        SendFramebufferUpdateRequest(c->client, 0, 0, c->client->width, c->client->height,
                                     incremental ? TRUE : FALSE);
        pthread_mutex_unlock(&c->send_lock);
    }
    wake_up(c);
    ctx_put(c);
}

/* RFB has no request for the server's clipboard: the server pushes it when it changes. This hands
   the last text the server pushed to the clipboard callback again. */
EXPORT void freevnc_request_server_clipboard(void *context)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    server_clipboard_cb cb = c->connection_mode == CONNECTION_MODE_ARD
        ? c->on_server_clipboard : c->on_server_cut_text;
    if (cb && c->last_clipboard)
    {
        cb(c, c->last_clipboard, c->last_clipboard_length);
    }
    ctx_put(c);
}

/* text is UTF-8; length is its length in UTF-16 units (the managed string's Length). RFB cut text
   is ISO 8859-1, so characters beyond it become '?'. */
EXPORT void freevnc_send_clipboard(void *context, const char *text, int length)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    if (c->connected && text)
    {
        size_t bytes = strlen(text);
        char *latin1 = malloc(bytes + 1);
        if (latin1)
        {
            int n = 0;
            int units = 0;
            const unsigned char *p = (const unsigned char *) text;
            while (*p && (length < 0 || units < length))
            {
                uint32_t cp = utf8_next(&p);
                units += cp > 0xFFFF ? 2 : 1;
                latin1[n++] = cp <= 0xFF ? (char) cp : '?';
            }
            pthread_mutex_lock(&c->send_lock);
            SendClientCutText(c->client, latin1, n);
            pthread_mutex_unlock(&c->send_lock);
            free(latin1);
        }
    }
    ctx_put(c);
}

EXPORT void freevnc_send_keyboard_event(void *context, uint32_t keycode, uint32_t keysym, int down)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    if (c->connected)
    {
        pthread_mutex_lock(&c->send_lock);
        /* With a key code (XT scan code), the extended key event when the server has it. */
        if (keycode == 0 || !SendExtendedKeyEvent(c->client, keysym, keycode, down ? TRUE : FALSE))
        {
            SendKeyEvent(c->client, keysym, down ? TRUE : FALSE);
        }
        pthread_mutex_unlock(&c->send_lock);
    }
    ctx_put(c);
}

EXPORT void freevnc_send_mouse_input(void *context, uint8_t buttonMask, uint16_t x, uint16_t y)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    if (c->connected)
    {
        int px = x < c->client->width ? x : c->client->width - 1;
        int py = y < c->client->height ? y : c->client->height - 1;
        pthread_mutex_lock(&c->send_lock);
        SendPointerEvent(c->client, px < 0 ? 0 : px, py < 0 ? 0 : py, buttonMask);
        pthread_mutex_unlock(&c->send_lock);
    }
    ctx_put(c);
}

/* Sends SetDesktopSize with the one screen the server announced, resized. libvncclient 0.9.14's
   own SendExtDesktopSize leaves the screen id, position, flags and padding uninitialised, which
   servers reject or take as a new screen (TigerVNC), so the message is built here. */
static rfbBool send_set_desktop_size(rfbClient *client, uint16_t width, uint16_t height)
{
    uint8_t message[8 + 16];
    memset(message, 0, sizeof(message));
    message[0] = rfbSetDesktopSize;
    message[2] = (uint8_t) (width >> 8);
    message[3] = (uint8_t) width;
    message[4] = (uint8_t) (height >> 8);
    message[5] = (uint8_t) height;
    message[6] = 1; /* number of screens */
    /* client->screen holds the screen as received, in network byte order. */
    memcpy(message + 8, &client->screen.id, 4);
    message[8 + 8] = (uint8_t) (width >> 8);
    message[8 + 9] = (uint8_t) width;
    message[8 + 10] = (uint8_t) (height >> 8);
    message[8 + 11] = (uint8_t) height;
    memcpy(message + 8 + 12, &client->screen.flags, 4);
    return WriteToRFBServer(client, (const char *) message, sizeof(message));
}

EXPORT void freevnc_set_desktop_size(void *context, uint16_t width, uint16_t height)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    if (c->connected && width > 0 && height > 0)
    {
        if (c->client->screen.width == 0 && c->client->screen.height == 0)
        {
            log_error("the server has not announced remote resizing; %ux%u not sent", width, height);
        }
        else if (width != c->client->width || height != c->client->height)
        {
            pthread_mutex_lock(&c->send_lock);
            send_set_desktop_size(c->client, width, height);
            pthread_mutex_unlock(&c->send_lock);
            log_info("asked the server for a %ux%u desktop", width, height);
        }
    }
    ctx_put(c);
}

/* Apple's desktop switch message has no equivalent in libvncclient. */
EXPORT int freevnc_send_switch_desktop(void *context, uint16_t x, uint16_t y)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return FREEVNC_ERROR_INVALID;
    }
    log_error("switching the desktop (%u, %u) is an Apple extension libvncclient does not have",
              x, y);
    ctx_put(c);
    return FREEVNC_ERROR_UNSUPPORTED;
}

EXPORT void freevnc_set_connection_mode(void *context, uint8_t mode)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    c->connection_mode = mode == CONNECTION_MODE_ARD ? CONNECTION_MODE_ARD : CONNECTION_MODE_VNC;
    ctx_put(c);
}

EXPORT void freevnc_set_log_output(const char *path, const char *name)
{
    install_loggers();
    char file[4096];
    if (!name || !*name)
    {
        return;
    }
    if (path && *path)
    {
        snprintf(file, sizeof(file), "%s/%s", path, name);
    }
    else
    {
        snprintf(file, sizeof(file), "%s", name);
    }
    FILE *f = fopen(file, "a");
    if (!f)
    {
        return;
    }
    pthread_mutex_lock(&log_lock);
    if (log_file)
    {
        fclose(log_file);
    }
    log_file = f;
    pthread_mutex_unlock(&log_lock);
}

#define SETTER(name, field, type)                                  \
    EXPORT void name(void *context, type fn)                       \
    {                                                              \
        freevnc_context *c = ctx_get(context);                     \
        if (!c)                                                    \
        {                                                          \
            return;                                                \
        }                                                          \
        c->field = fn;                                             \
        ctx_put(c);                                                \
    }

SETTER(freenvc_set_on_display_info, on_display_info, display_info2_cb)
SETTER(freevnc_set_on_region_updated, on_region_updated, region_updated_cb)
SETTER(freenvc_set_on_server_clipboard, on_server_clipboard, server_clipboard_cb)
SETTER(freenvc_set_on_display_change, on_display_change, display_change_cb)
SETTER(freevnc_set_on_server_cut_text, on_server_cut_text, server_clipboard_cb)
/* libvncclient verifies VeNCrypt certificates against CA files itself and offers no hook with
   the server's certificate, so this callback is kept but never raised. */
SETTER(freenvc_set_on_verify_certificate, on_verify_certificate, verify_certificate_cb)

EXPORT void freevnc_set_proxy_hostname(void *context, const char *host)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    replace_string(&c->proxy_host, host);
    ctx_put(c);
}

EXPORT void freevnc_set_quality_mode(void *context, uint32_t qualityMode)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    c->quality_mode = qualityMode;
    if (c->client)
    {
        apply_quality(c);
        if (c->connected)
        {
            pthread_mutex_lock(&c->send_lock);
            SetFormatAndEncodings(c->client);
            pthread_mutex_unlock(&c->send_lock);
        }
    }
    ctx_put(c);
}

EXPORT void freevnc_set_security_type(void *context, uint32_t securityType)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    c->security_type = securityType;
    ctx_put(c);
}

/* Apple's session select (ask to share, share, virtual session) is not part of libvncclient; the
   choice is kept and logged. */
EXPORT void freevnc_set_session_select_request_type(void *context, uint32_t type)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    c->session_select_type = type;
    ctx_put(c);
}

EXPORT void freevnc_set_session_visibility(void *context, int visibility, const char *message)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    c->session_visible = visibility != 0;
    replace_string(&c->session_message, message);
    ctx_put(c);
}

EXPORT void freevnc_set_preferred_encoding(void *context, uint32_t encoding)
{
    freevnc_context *c = ctx_get(context);
    if (!c)
    {
        return;
    }
    c->preferred_encoding = encoding;
    c->encoding_set = 1;
    if (c->client)
    {
        apply_encodings(c);
        if (c->connected)
        {
            pthread_mutex_lock(&c->send_lock);
            SetFormatAndEncodings(c->client);
            pthread_mutex_unlock(&c->send_lock);
        }
    }
    ctx_put(c);
}
