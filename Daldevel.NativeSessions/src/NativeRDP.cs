using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Calls into the native RDP library (libDaldevelRdp.so beside the assembly; built from
    /// stubs/rdp over FreeRDP 2). Every function is cdecl; a bool is a 4-byte int and a string a
    /// UTF-8 char* that the library copies. The instance returned by CreateInstance is the key of
    /// every call and the first argument of every callback; callbacks are raised on the thread
    /// that runs CheckEventHandles, except ClipboardUpdate (clipboard channel thread).
    /// </summary>
    internal static class NativeRDP
    {
        public const string LibName = "libDaldevelRdp.so";

        /// <summary>
        /// A rectangle of the buffer was redrawn (bytes B, G, R and an unused fourth, as a Cairo
        /// RGB24 surface; rows of Width * 4 bytes, Width rounded up to even).
        /// </summary>
        public delegate void RegionUpdatedCallback(IntPtr instance, int x, int y, int width, int height);

        /// <summary>
        /// The server (or the gateway) needs credentials the configuration did not give; the
        /// strings may be replaced. Returning false cancels the connection.
        /// </summary>
        public delegate bool AuthenticateCallback(IntPtr instance, ref string username, ref string password, ref string domain);

        /// <summary>
        /// The desktop size changed; returns a buffer of width (rounded up to even) * height * 4
        /// bytes that the library draws into from then on.
        /// </summary>
        public delegate IntPtr DesktopSizeChangedCallback(IntPtr instance, int width, int height);

        /// <summary>
        /// data is the server certificate in PEM (length bytes); flags are FreeRDP's
        /// VERIFY_CERT_FLAG_* bits. Returns 1 to accept and store, 2 to accept for this session,
        /// 0 to reject.
        /// </summary>
        public delegate int VerifyX509CertificateCallback(IntPtr instance, IntPtr data, int length, string hostname, int port, uint flags);

        /// <summary>
        /// A new pointer shape: w * h RGBA pixels (4 bytes each, rows of w * 4 bytes), hot spot
        /// at hotX, hotY. The data stays valid until FreeCursor returns it.
        /// </summary>
        public delegate void NewCursorCallback(IntPtr instance, uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY);

        /// <summary>
        /// The pointer is no longer used; returns the data pointer given to NewCursor, which the
        /// library then frees (Zero: nothing is freed).
        /// </summary>
        public delegate IntPtr FreeCursorCallback(IntPtr instance, uint id);

        public delegate void SetCursorCallback(IntPtr instance, uint id);

        public delegate void DefaultCursorCallback(IntPtr instance);

        /// <summary>
        /// The server's clipboard text: UTF-8, length in bytes.
        /// </summary>
        public delegate void ClipboardUpdateCallback(IntPtr instance, IntPtr buffer, int length);

        /// <summary>
        /// The session ended on an error; code is FreeRDP's last error (see GetLastError).
        /// </summary>
        public delegate void ErrorCallback(IntPtr instance, int code);

        [DllImport(LibName, EntryPoint = "nrdp_create_instance", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateInstance();

        [DllImport(LibName, EntryPoint = "nrdp_free_instance", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeInstance(IntPtr instance);

        /// <summary>
        /// Returns 1 once connected, 0 on failure (GetLastError tells why).
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Connect(IntPtr instance);

        [DllImport(LibName, EntryPoint = "nrdp_disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Disconnect(IntPtr instance);

        /// <summary>
        /// FreeRDP's last error: class in the high 16 bits (1 server error info, 2 connect
        /// error), code in the low 16 bits; for example 0x00020006 connect failed, 0x00020009
        /// authentication failed, 0x00020014 logon failure, 0x0002000D transport failed.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_get_last_error", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLastError(IntPtr instance);

        /// <summary>
        /// Waits (up to 100 ms) for data from the server.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_wait_for_single_object", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WaitForSingleObject(IntPtr instance);

        /// <summary>
        /// Handles what the server sent, drawing into buffer. Returns 1 while the session lives,
        /// 0 once it ended.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_check_event_handles", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CheckEventHandles(IntPtr instance, IntPtr buffer);

        [DllImport(LibName, EntryPoint = "nrdp_set_initial_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetInitialBuffer(IntPtr instance, IntPtr buffer);

        [DllImport(LibName, EntryPoint = "nrdp_set_paths", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPaths(IntPtr instance, string homePath);

        [DllImport(LibName, EntryPoint = "nrdp_set_console_mode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetConsoleMode(IntPtr instance, bool console, bool restrictedAdmin);

        [DllImport(LibName, EntryPoint = "nrdp_set_smart_sizing", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSmartSizing(IntPtr instance, bool smartSizing);

        [DllImport(LibName, EntryPoint = "nrdp_set_keyboard_layout", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetKeyboardLayout(IntPtr instance, int layoutId);

        [DllImport(LibName, EntryPoint = "nrdp_set_performance_flags", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPerformanceFlags(IntPtr instance, bool disableWallpaper, bool allowFontSmoothing, bool allowDesktopComposition, bool enableBitmapCache, bool disableFullWindowDrag, bool disableMenuAnims, bool disableThemes);

        [DllImport(LibName, EntryPoint = "nrdp_set_redirect_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRedirectClipboard(IntPtr instance, bool redirect);

        [DllImport(LibName, EntryPoint = "nrdp_set_redirect_smart_cards", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRedirectSmartCards(IntPtr instance, bool redirect);

        /// <summary>
        /// Sends the local Caps, Num and Scroll Lock states once the session is active.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_sync_toggle_keys", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SyncToggleKeys(IntPtr instance);

        [DllImport(LibName, EntryPoint = "nrdp_set_alternate_shell", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAlternateShell(IntPtr instance, string shell);

        [DllImport(LibName, EntryPoint = "nrdp_set_shell_working_directory", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetShellWorkingDirectory(IntPtr instance, string directory);

        [DllImport(LibName, EntryPoint = "nrdp_set_redirect_all_drives", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRedirectAllDrives(IntPtr instance, bool redirect);

        [DllImport(LibName, EntryPoint = "nrdp_set_redirect_home_drive", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRedirectHomeDrive(IntPtr instance, bool redirect);

        [DllImport(LibName, EntryPoint = "nrdp_redirect_drive", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RedirectDrive(IntPtr instance, string name, string path);

        [DllImport(LibName, EntryPoint = "nrdp_set_load_balance_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLoadBalanceInfo(IntPtr instance, string info);

        /// <summary>
        /// colorDepth 8, 15, 16, 24 or 32 (other values give 32); port 0 gives 3389; codecLevel
        /// 6 bitmap updates, 7 RemoteFX, 8 graphics pipeline (RDP 8).
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_set_connection_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetConnectionInfo(IntPtr instance, string host, string username, string password, string domain, uint width, uint height, uint colorDepth, uint port, int codecLevel);

        [DllImport(LibName, EntryPoint = "nrdp_set_security_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSecurityInfo(IntPtr instance, bool useTLS, bool useNLA);

        [DllImport(LibName, EntryPoint = "nrdp_set_hyperv_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetHyperVInfo(IntPtr instance, string preConnectionBlob);

        [DllImport(LibName, EntryPoint = "nrdp_set_gateway_settings", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetGatewaySettings(IntPtr instance, string hostname, uint port, string username, string password, string domain, bool bypassLocal);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_region_updated", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnRegionUpdated(IntPtr instance, RegionUpdatedCallback callback);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_authenticate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnAuthenticate(IntPtr instance, AuthenticateCallback callback);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_desktop_size_changed", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnDesktopSizeChanged(IntPtr instance, DesktopSizeChangedCallback callback);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_verify_x509_certificate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnVerifyX509Certificate(IntPtr instance, VerifyX509CertificateCallback callback);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_cursor_notifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnCursorNotifications(IntPtr instance, NewCursorCallback newCursor, FreeCursorCallback freeCursor, SetCursorCallback setCursor, DefaultCursorCallback defaultCursor);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_clipboard_update", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnClipboardUpdate(IntPtr instance, ClipboardUpdateCallback callback);

        [DllImport(LibName, EntryPoint = "nrdp_set_on_error", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOnError(IntPtr instance, ErrorCallback callback);

        /// <summary>
        /// Maps a hardware key code (type 2: X/evdev key codes as GDK reports them, 1: Apple) to
        /// a Windows virtual key code.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_get_vk_from_keycode", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVKFromKeyCode(uint keycode, uint type);

        /// <summary>
        /// Maps a virtual key code to a scan code for the keyboard type (4: IBM enhanced); bit
        /// 0x100 marks an extended key.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_get_scancode_from_vk", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetScanCodeFromVK(uint vk, uint keyboardType);

        [DllImport(LibName, EntryPoint = "nrdp_send_scancode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendScanCode(IntPtr instance, int flags, uint scancode);

        /// <summary>
        /// Types one character (a press and a release); a Unicode X keysym (0x01000000 + code
        /// point) is taken as its code point.
        /// </summary>
        [DllImport(LibName, EntryPoint = "nrdp_send_unicode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendUnicode(IntPtr instance, int unicode);

        [DllImport(LibName, EntryPoint = "nrdp_send_cursor_event", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendCursorEvent(IntPtr instance, int x, int y, int flags);

        [DllImport(LibName, EntryPoint = "nrdp_send_clipboard", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendClipboard(IntPtr instance, string text, int length);
    }
}
