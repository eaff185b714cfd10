/*
 * Declares the encoding and quality values a session sends, and the P/Invoke entry points of the
 * native VNC/ARD library, all keyed by an opaque context handle. VNCSession creates a context,
 * registers its callbacks and settings, and then calls Connect. A worker thread then loops on
 * WaitForSingleOjbect followed by CheckEventHandles, and the native side raises the registered
 * callbacks from inside that call. A negative CheckEventHandles result, or Disconnect clearing
 * IsRunning, ends the loop, and the thread then calls Disconnect.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Values are sent unchanged as the preferred encoding number.
    /// </summary>
    public enum Encoding
    {
        Raw = 0,
        Hextile = 5,
        ZLib = 6,
        Tight = 7,
        Ultra = 9,
        Zrle = 16,
        /// <summary>
        /// Both names hold 16, so code that switches on the value cannot tell them apart.
        /// </summary>
        ZRLE = Zrle,

        /// <summary>
        /// No RFB encoding number: the library keeps its own order of encodings.
        /// </summary>
        RemoteFx = -1,
    }

    /// <summary>
    /// There is no member for 0, so default(ARDQuality) is not a named value; VNCSession sends this
    /// setting only in ARD mode.
    /// </summary>
    public enum ARDQuality
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Full = 4,
    }

    internal static class ARDNativeAPI
    {
        /// <summary>
        /// VNCSession casts this to uint for SetSessionSelectRequestType and sends it only in ARD
        /// mode.
        /// </summary>
        public enum SessionSelectRequestType
        {
            AskToShare = 0,
            Share = 1,
            Virtual = 2
        }
        
        /// <summary>
        /// Only this delegate declares Cdecl; the others use the platform default convention for
        /// unmanaged function pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint DisplayInfo2Callback(IntPtr context, IntPtr updateRect, IntPtr displayInfo2);

        /// <summary>
        /// Raised from inside CheckEventHandles; VNCSession forwards the rectangle to
        /// RegionUpdated.
        /// </summary>
        public delegate void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height);
        /// <summary>
        /// The same delegate is registered through SetOnServerClipboard in ARD mode and through
        /// SetOnVncServerServerCutText in VNC mode.
        /// </summary>
        public delegate void ServerClipboardCallback(IntPtr context, IntPtr text, int length);
        public delegate void VncDisplayChangeCallback(IntPtr context, IntPtr updateRect);
        /// <summary>
        /// VNCSession returns -1 when the context is unknown or no VerifyCertificate handler is
        /// set.
        /// </summary>
        public delegate int VncVerifyCertificateCallback(IntPtr context, IntPtr data, int size);

        /// <summary>
        /// Loaded relative to the process working directory or library search path.
        /// </summary>
        public const string LibName = "lib/libDaldevelVnc.so";

        /// <summary>
        /// VNCSession calls this only when a context exists and ignores the result.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_cancel_connection", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Cancel(IntPtr context);

        /// <summary>
        /// A negative result makes the VNCSession update loop stop and tear down the session.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_check_event_handles", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckEventHandles(IntPtr context);

        /// <summary>
        /// A negative result is treated as failure: the session is removed from SessionsByContext
        /// and Disconnect is called on the context.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Connect(IntPtr context);

        /// <summary>
        /// The returned context is the key for every other call and for SessionsByContext. The
        /// password is passed as a plain managed string.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_context_new", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(string host, int port, string username, string password, bool forceVNC);

        /// <summary>
        /// Called after a failed Connect and at the end of the update thread.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Disconnect(IntPtr context);

        /// <summary>
        /// The uint is cast to int and multiplied by width and 4 to size the frame buffer.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_server_height", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetServerHeight(IntPtr context);

        [DllImport(LibName, EntryPoint = "freevnc_get_server_width", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetServerWidth(IntPtr context);

        /// <summary>
        /// bool return values use the default P/Invoke marshalling, a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_get_apple_remote_desktop", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsAppleRemoteDesktop(IntPtr context);
        
        /// <summary>
        /// VNCSession.Disconnect uses this to wake a thread blocked in WaitForSingleOjbect.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_request_framebuffer_update", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestFramebufferUpdate(IntPtr context, bool incremental);

        [DllImport(LibName, EntryPoint = "freevnc_request_server_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestServerClipboard(IntPtr context);

        /// <summary>
        /// The managed string is marshalled with the default DllImport CharSet for each call.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendClipboard(IntPtr context, string text, int length);

        [DllImport(LibName, EntryPoint = "freevnc_send_switch_desktop", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendSwitchDesktop(IntPtr context, ushort x, ushort y);
        
        /// <summary>
        /// Width and height are ushort, so values above 65535 cannot be passed.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_desktop_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDesktopSize(IntPtr context, ushort width, ushort height);
        
        /// <summary>
        /// VNCSession always passes 0 as keycode and sends only the keysym.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_keyboard_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendKeyboardInput(IntPtr context, uint keycode, uint keysym, bool down);

        /// <summary>
        /// Each bit of buttonMask is one mouse button; VNCSession truncates its int mask to a byte.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_send_mouse_input", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendMouseInput(IntPtr context, byte buttonMask, UInt16 x, UInt16 y);
        
        /// <summary>
        /// VNCSession passes 1 for VNC and 2 for ARD.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_connection_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetConnectionMode(IntPtr context, byte mode);

        /// <summary>
        /// VNCSession passes its MemoryBuffer handle before every CheckEventHandles call, while it
        /// holds the buffer's lock.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_display_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDisplayBuffer(IntPtr context, IntPtr buffer);

        /// <summary>
        /// Takes no context, so the setting is not tied to a single session.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_log_output", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLogOutputFile(string path, string name);

        /// <summary>
        /// Several entry points are spelled "freenvc"; these must match the exported symbol names
        /// exactly.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freenvc_set_on_display_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDisplayInfo(IntPtr context, DisplayInfo2Callback fn);

        /// <summary>
        /// VNCSession registers this in both ARD and VNC modes.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_on_region_updated", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnRegionUpdated(IntPtr context, RegionUpdatedCallback fn);
        
        /// <summary>
        /// ARD mode only; VNC mode registers the same delegate through SetOnVncServerServerCutText.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freenvc_set_on_server_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnServerClipboard(IntPtr context, ServerClipboardCallback fn);

        /// <summary>
        /// VNC mode only; the callback replaces MemoryBuffer with one sized from the new server
        /// dimensions.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freenvc_set_on_display_change", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncDisplayChange(IntPtr context, VncDisplayChangeCallback fn);

        /// <summary>
        /// Registered only in VNC mode.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freenvc_set_on_verify_certificate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncVerifyCertificate(IntPtr context, VncVerifyCertificateCallback fn);

        /// <summary>
        /// VNCSession calls this only when ProxyHostName is not null or empty.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_proxy_hostname", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetProxyHostname(IntPtr context, string host);
        
        /// <summary>
        /// Sent only in ARD mode.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_quality_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetQualityMode(IntPtr context, uint qualityMode);

        [DllImport(LibName, EntryPoint = "freevnc_set_security_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSecurityType(IntPtr context, uint securityType);

        [DllImport(LibName, EntryPoint = "freevnc_set_session_select_request_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionSelectRequestType(IntPtr context, uint type);

        [DllImport(LibName, EntryPoint = "freevnc_set_session_visibility", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSessionVisibility(IntPtr context, bool visibility, string message);
        
        /// <summary>
        /// VNCSession casts Encoding to uint, so RemoteFx (-1) arrives as 4294967295.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_preferred_encoding", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetVncPreferredEncoding(IntPtr context, uint encoding);

        /// <summary>
        /// Blocks the calling thread; it must not be called on the UI thread.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_waitforsingleobject", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WaitForSingleOjbect(IntPtr context);
        
        /// <summary>
        /// VNC-mode counterpart of SetOnServerClipboard.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_set_on_server_cut_text", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVncServerServerCutText(IntPtr context, ServerClipboardCallback fn);
        
        /// <summary>
        /// Uses the same default 4-byte BOOL return marshalling as IsAppleRemoteDesktop.
        /// </summary>
        [DllImport(LibName, EntryPoint = "freevnc_is_remote_sizing_supported", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsRemoteSizingSupported(IntPtr context);
    }
}
