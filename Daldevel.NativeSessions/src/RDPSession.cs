/*
 * Wraps one native RDP client instance for a GTK front end. Connect allocates a frame buffer at 4
 * bytes per pixel, creates the native instance, pushes every configuration setting into it,
 * registers managed callbacks and opens the connection. A static map from native instance pointer
 * to session lets the static callbacks route screen, cursor, clipboard, size and error
 * notifications back to the owning object. StartUpdateProcess then runs a dedicated thread that
 * pumps native events into the current buffer until IsRunning goes false or the native side stops;
 * that thread then disconnects and frees the instance, unregisters it and disposes the buffer.
 */
using System;
using Core;
using Gdk;
using Key = Gdk.Key;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Daldevel.Utils;
using RDPType = Daldevel.RemoteDesktopManager.RDPType;
using AuthentificationLevel = Daldevel.RemoteDesktopManager.AuthentificationLevel;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Represents a RDP Session
    /// </summary>
    public class RDPSession : IRDPSession, ISession
    {
        #region Private Members

        /// <summary>
        /// Delegate used for the RegionUpdated callback
        /// </summary>
        private NativeRDP.RegionUpdatedCallback RegionUpdatedCallback;

        /// <summary>
        /// Delegate used for the password callback
        /// </summary>
        private NativeRDP.AuthenticateCallback AuthenticateCallback;

        /// <summary>
        /// Delegate used for the DesktopSizeChanged callback
        /// </summary>
        private NativeRDP.DesktopSizeChangedCallback DesktopSizeChangedCallback;

        /// <summary>
        /// Delegate used for the X509Certificate callback
        /// </summary>
        private NativeRDP.VerifyX509CertificateCallback VerifyX509CertificateCallback;

        /// <summary>
        /// Delegate used for the new cursor callback
        /// </summary>
        private NativeRDP.NewCursorCallback NewCursorCallback;

        /// <summary>
        /// Delegate used for the free cursor callback
        /// </summary>
        private NativeRDP.FreeCursorCallback FreeCursorCallback;

        /// <summary>
        /// Delegate used for the set cursor callback
        /// </summary>
        private NativeRDP.SetCursorCallback SetCursorCallback;

        /// <summary>
        /// Delegate used for the default cursor callback
        /// </summary>
        private NativeRDP.DefaultCursorCallback DefaultCursorCallback;

        /// <summary>
        /// Delegate used for the clipboard update callback
        /// </summary>
        private NativeRDP.ClipboardUpdateCallback ClipboardUpdateCallback;

        /// <summary>
        /// Delegate used for the general RDP error callback
        /// </summary>
        private NativeRDP.ErrorCallback ErrorCallback;

        /// <summary>
        /// Width of the Session
        /// </summary>
        private int width;

        /// <summary>
        /// Height of the Session
        /// </summary>
        private int height;

        #endregion

        #region Public Properties

        /// <summary>
        /// MemoryBuffer where the RDP content will be written
        /// </summary>
        public IMemoryBuffer MemoryBuffer { get; private set; }

        /// <summary>
        /// General configuration information for this RDP session
        /// </summary>
        public RDPConfiguration Configuration { get; set; }

        /// <summary>
        /// Pointer for the native instance that we got from native RDP layer
        /// </summary>
        private IntPtr Instance { get; set; }

        /// <summary>
        /// Callback received when the native instance has no more process, itr has been disconnected
        /// </summary>
        public OnDisconnectionCompleted OnDisconnectionCompleted { get; set; }

        /// <summary>
        /// OnNewCursor event
        /// </summary>
        public OnNewCursor OnNewCursor { get; set; }

        /// <summary>
        /// OnFreeCursor event
        /// </summary>
        public OnFreeCursor OnFreeCursor { get; set; }

        /// <summary>
        /// OnSetCursor event
        /// </summary>
        public OnSetCursor OnSetCursor { get; set; }

        /// <summary>
        /// OnDefaultCursor event
        /// </summary>
        public OnDefaultCursor OnDefaultCursor { get; set; }

        /// <summary>
        /// OnRegionUpdated event
        /// </summary>
        public RegionUpdated OnRegionUpdated { get; set; }

        /// <summary>
        /// OnDesktopSizeChanged event
        /// </summary>
        public DesktopSizeChanged OnDesktopSizeChanged { get; set; }

        /// <summary>
        /// ServerClipboardChanged event
        /// </summary>
        public ServerClipboardChanged ServerClipboardChanged { get; set; }

        /// <summary>
        /// ErrorCodeReceived event
        /// </summary>
        public ErrorCodeReceived ErrorCodeReceived { get; set; }

        /// <summary>
        /// Height of the rdp session
        /// </summary>
        public int Height
        {
            get => height;
            // Height is stored exactly as given; only Width is adjusted.
            set => height = value;
        }

        /// <summary>
        /// Width of the rdp session
        /// </summary>
        public int Width
        {
            get => width;
            // An odd value is rounded up by one, so 1365 becomes 1366 while 1366 stays; the buffer
            // size and the size sent to the native layer both use this adjusted value.
            set => width = value + (value % 2); //Make sure its always a even number
        }

        /// <summary>
        /// define if the thread need to run or not
        /// </summary>
        public bool IsRunning { get; private set; }

        #endregion

        /// <summary>
        /// Contains all the key that needs to <b>not</b> be send through unicode
        /// This is required since some keys have no utf-8 representation
        /// And will always fail on the rdp side
        /// </summary>
        private readonly HashSet<Key> ExcludedUnicodeKeys = new HashSet<Key>();

        /// <summary>
        /// Connects to the instance configured by <value>RDPSession.Config</value>
        /// </summary>
        /// <returns></returns>
        public int Connect()
        {
            // The set is filled before any input can be sent, so SendKeyboardInput always sees the
            // full list; calling Connect again only re-adds the same keys, which the HashSet
            // ignores.
            BuildUnicodeExcludeList();

            // Width and Height must be set before Connect: a 1920 x 1080 session asks for 1920 *
            // 1080 * 4 = 8,294,400 bytes.
            MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(Width * Height * 4);
            if (MemoryBuffer == null) //If we can't allocate the buffer abort
            {
                // int.MaxValue is the generic failure code used whenever no native error code is
                // available.
                return int.MaxValue;
            }


            Instance = NativeRDP.CreateInstance();
            if (Instance == IntPtr.Zero) //If we can't create the session abort
            {
                return int.MaxValue;
            }

            // Registration has to come before any native setter or Connect call, because the
            // static callbacks look the session up by this pointer and drop notifications for
            // instances not in the map.
            SessionsByInstance[Instance] = this; //Adds this object to the cache when it get a callback from the instance
            // The delegate is kept in a field so the garbage collector keeps it alive for as long
            // as native code may call it; a delegate held only by a local could be collected while
            // native code still holds its pointer.
            ErrorCallback = OnErrorCallback;
            NativeRDP.SetOnError(Instance, ErrorCallback);

            // The native layer writes pixels into this unmanaged buffer until a desktop size
            // change hands it a new one.
            NativeRDP.SetInitialBuffer(Instance, MemoryBuffer.Handle);
            // Environment.SpecialFolder.Personal resolves to the user's home directory on
            // Unix-like systems.
            NativeRDP.SetPaths(Instance, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            NativeRDP.SetConsoleMode(Instance, Configuration.UseConsoleMode, Configuration.UseRestrictAdminMode);
            NativeRDP.SetSmartSizing(Instance, Configuration.SmartSizing);
            NativeRDP.SetKeyboardLayout(Instance, Configuration.KeyboardLayoutID);
            NativeRDP.SetPerformanceFlags(Instance, Configuration.DisableWallpaper, Configuration.AllowFontSmoothing, Configuration.AllowDesktopComposition, Configuration.EnableBitmapCache, Configuration.DisableFullWindowDrag, Configuration.DisableMenuAnims, Configuration.DisableThemes);
            NativeRDP.SetRedirectClipboard(Instance, Configuration.RedirectClipboard);
            NativeRDP.SetRedirectSmartCards(Instance, Configuration.RedirectSmartCards);
            NativeRDP.SyncToggleKeys(Instance);

            // Alternate shell settings are sent only outside seamless mode and only when
            // UseAlternateShell is set; otherwise neither value reaches the native layer.
            if (!(Configuration.UseSeamlessMode))
            {
                if (Configuration.UseAlternateShell)
                {
                    NativeRDP.SetAlternateShell(Instance, Configuration.AlternateShell);
                    NativeRDP.SetShellWorkingDirectory(Instance, Configuration.ShellWorkingDirectory);
                }
            }

            // Drive settings are sent only when hard drive redirection is on; individual folders
            // also need RedirectSpecificFolders and a non-empty list.
            if (Configuration.RedirectHardDrives)
            {
                NativeRDP.SetRedirectAllDrives(Instance, Configuration.RedirectAllDrives);
                NativeRDP.SetRedirectHomeDrive(Instance, Configuration.RedirectHomeFolder);
                if (!Configuration.RedirectedDrives.IsEmpty() && Configuration.RedirectSpecificFolders)
                {
                    foreach (string str in Configuration.RedirectedDrives)
                    {
                        // The share label is the last path segment: "/home/user/Shared" gives
                        // "Shared", a path ending in '/' gives an empty label, and a path with no
                        // '/' is used whole because LastIndexOf returns -1.
                        string dLabel = str.Substring(str.LastIndexOf('/') + 1);
                        NativeRDP.RedirectDrive(Instance, dLabel, str);
                    }
                }
            }


            if (!string.IsNullOrEmpty(Configuration.LoadBalancingInfo))
            {
                NativeRDP.SetLoadBalanceInfo(Instance, Configuration.LoadBalancingInfo);
            }


            // Width and Height are cast to uint, so they must already be positive; this is the
            // same even-adjusted size used to allocate the buffer.
            NativeRDP.SetConnectionInfo(Instance, Configuration.Host, Configuration.Username, Configuration.Password.FromSecureString(), Configuration.Domain, (uint)Width, (uint)Height, (uint)RDPService.GetColorIntValue(Configuration.ScreenColor), (uint)Configuration.Port, Configuration.CodecLevel);
            NativeRDP.SetSecurityInfo(Instance, Configuration.UseTLS, Configuration.UseNLA);

            // The pre-connection blob is sent only for Hyper-V connections that actually carry
            // one.
            if (Configuration.RDPType == RDPType.HyperV && !string.IsNullOrEmpty(Configuration.PreConnectionBlob))
            {
                NativeRDP.SetHyperVInfo(Instance, Configuration.PreConnectionBlob);
            }

            // Every callback is stored in a field before registration, for the same garbage
            // collection reason as ErrorCallback. Only the certificate callback is an instance
            // method; the others are static and find their session through SessionsByInstance.
            RegionUpdatedCallback = OnRegionUpdatedCallback;
            AuthenticateCallback = OnAuthenticateCallback;
            VerifyX509CertificateCallback = this.OnVerifyX509CertificateCallback;
            DesktopSizeChangedCallback = OnDesktopSizeChangedCallback;
            NewCursorCallback = OnNewCursorCallback;
            FreeCursorCallback = OnFreeCursorCallback;
            SetCursorCallback = OnSetCursorCallback;
            DefaultCursorCallback = OnDefaultCursorCallback;
            ClipboardUpdateCallback = OnClipboardUpdateCallback;
            //Call the instance with those callback
            NativeRDP.SetOnRegionUpdated(Instance, RegionUpdatedCallback);
            NativeRDP.SetOnAuthenticate(Instance, AuthenticateCallback);
            NativeRDP.SetOnDesktopSizeChanged(Instance, DesktopSizeChangedCallback);
            NativeRDP.SetOnVerifyX509Certificate(Instance, VerifyX509CertificateCallback);
            NativeRDP.SetOnCursorNotifications(Instance, NewCursorCallback, FreeCursorCallback, SetCursorCallback, DefaultCursorCallback);
            NativeRDP.SetOnClipboardUpdate(Instance, ClipboardUpdateCallback);

            // Gateway settings are sent only when a gateway host name is present; the other
            // gateway strings are replaced with empty strings when null, so no null reaches native
            // code.
            if (!string.IsNullOrEmpty(Configuration.GatewayHostname))
            {
                NativeRDP.SetGatewaySettings(Instance, Configuration.GatewayHostname ?? string.Empty, Configuration.GatewayPort, Configuration.GatewayUsername ?? string.Empty, Configuration.GatewayPassword ?? string.Empty, Configuration.GatewayDomain ?? string.Empty, Configuration.GatewayBypassLocal);
            }



            // A result of zero or less means the connection failed: the instance is unregistered
            // and freed, and the native error code is returned, or int.MaxValue when that code is
            // zero.
            if (NativeRDP.Connect(Instance) <= 0)
            {
                // The error must be read before FreeInstance, because it is fetched from the
                // instance itself.
                var err = GetLastError();

                SessionsByInstance.TryRemove(Instance, out _);
                NativeRDP.FreeInstance(Instance);

                return err != 0 ? err : int.MaxValue;
            }

            // Zero means connected, but StartUpdateProcess must still be called to set IsRunning
            // and start event processing; until then every input method returns early.
            return 0;
        }

        /// <summary>
        /// Disconnect the instance from the server
        /// </summary>
        public void Disconnect()
        {
            // Only managed state changes here. Dropping the two handlers stops further screen and
            // resize notifications, and clearing IsRunning makes the update thread leave its loop
            // after its current wait; that thread then performs the native disconnect and cleanup.
            OnRegionUpdated = null;
            OnDesktopSizeChanged = null;
            IsRunning = false;
        }

        /// <summary>
        /// Sends a keyboard input to the session instance. <value>key</value> is expected to be a gdk key received from a gtk window
        /// </summary>
        /// <param name="evnt"></param>
        /// <param name="down"></param>
        public void SendKeyboardInput(EventKey evnt, bool down)
        {
            // Input is dropped before StartUpdateProcess, after Disconnect, and once the update
            // thread has zeroed Instance.
            if (!IsRunning || Instance == IntPtr.Zero)
                return;

            // The bool & evaluates both sides. Unicode is used only for key presses when
            // SendUnicode is on and the key is not excluded, so every release and every excluded
            // key takes the scan code path below.
            if (Configuration.SendUnicode & down && !ExcludedUnicodeKeys.Contains(evnt.Key))
            {
                NativeRDP.SendUnicode(Instance, Convert.ToInt32(evnt.KeyValue));
            }
            else
            {
                var VkScanCode = NativeRDP.GetVKFromKeyCode(evnt.HardwareKeycode, 2); //Convert a GDK key code to a virtual key code (Https://msdn.microsoft.com/en-us/library/windows/desktop/dd375731(v=vs.85).aspx)
                var scancode = NativeRDP.GetScanCodeFromVK(VkScanCode, 4); //Convert the virtual key code to a Scancode since the api only accept those
                // Bit 0x100 of the returned scan code marks an extended key: 0x148 has it set and
                // 0x48 does not. The full value, bit included, is still passed to SendScanCode.
                var IsExtended = (scancode & 0x100) != 0; //Decode if key is an extended one (https://en.wikipedia.org/wiki/Scancode)
                var flags = down ? RDPConstants.KBD_FLAGS_DOWN : RDPConstants.KBD_FLAGS_RELEASE; //Translate the boolean into the corresponding flag

                // The extended flag is OR-ed onto the down or release flag and never replaces it.
                if (IsExtended)
                    flags |= RDPConstants.KBD_FLAGS_EXTENDED;

                NativeRDP.SendScanCode(Instance, flags, scancode); //Send the key
            }
        }

        /// <summary>
        /// Sends a keyboard input to the instance <value>scanCode</value> is expected to be a microsoft scancode, and flags should be one of the RDPConstants value
        /// </summary>
        /// <param name="scanCode"></param>
        /// <param name="flags"></param>
        public void SendKeyboardInput(uint scanCode, int flags)
        {
            // Scan code and flags are sent unchanged, so the caller must already have combined the
            // down, release and extended flags.
            if (!IsRunning || Instance == IntPtr.Zero)
                return;

            NativeRDP.SendScanCode(Instance, flags, scanCode);
        }

        /// <summary>
        /// Convert <value>key</value> GDKKey to scancode and send it to the instance. Will send a key up if <value>down</value> is false
        /// </summary>
        /// <param name="key"></param>
        /// <param name="down"></param>
        public void SendKeyboardInput(uint key, bool down)
        {
            if (!IsRunning || Instance == IntPtr.Zero)
                return;

            // key goes through the same conversion as evnt.HardwareKeycode in the overload above,
            // so it must be a value of that kind; this overload has no unicode path.
            var VkScanCode = NativeRDP.GetVKFromKeyCode(key, 2); //Convert a GDK key code to a virtual key code (Https://msdn.microsoft.com/en-us/library/windows/desktop/dd375731(v=vs.85).aspx)
            var scancode = NativeRDP.GetScanCodeFromVK(VkScanCode, 4); //Convert the virtual key code to a Scancode since the api only accept those
            var IsExtended = (scancode & 0x100) != 0; //Decode if key is an extended one (https://en.wikipedia.org/wiki/Scancode)
            var flags = down ? RDPConstants.KBD_FLAGS_DOWN : RDPConstants.KBD_FLAGS_RELEASE; //Translate the boolean into the corresponding flag

            if (IsExtended)
                flags |= RDPConstants.KBD_FLAGS_EXTENDED;

            NativeRDP.SendScanCode(Instance, flags, scancode); //Send the key
        }


        /// <summary>
        /// Send an unicode char to the session
        /// </summary>
        /// <param name="unicodeChar"></param>
        public void SendKeyboardInput(char unicodeChar)
        {
            if (!IsRunning || Instance == IntPtr.Zero)
                return;

            // A char holds one UTF-16 code unit, so a character outside the Basic Multilingual
            // Plane can only arrive here as two separate surrogate calls.
            NativeRDP.SendUnicode(Instance, unicodeChar);
        }

        /// <summary>
        /// Send a mouse input to the instance, the expected flags are a mix of the one found in RDPConstants
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SendMouseInput(int flags, int x, int y)
        {
            if (!IsRunning || Instance == IntPtr.Zero)
                return;

            // Note the argument order: the native call takes the position first and the flags
            // last.
            NativeRDP.SendCursorEvent(Instance, x, y, flags);
        }

        /// <summary>
        /// Send a clipboard modification to the RDP instance
        /// </summary>
        /// <param name="text"></param>
        public void SendClipboard(string text)
        {
            if (!IsRunning || Instance == IntPtr.Zero || text == null)
                return;

            // The length passed is text.Length, a count of UTF-16 code units rather than bytes; an
            // empty string is still sent, with length zero.
            NativeRDP.SendClipboard(Instance, text, text.Length);
        }



        /// <summary>
        /// Gets the last error received from the session instance
        /// </summary>
        /// <returns></returns>
        private int GetLastError()
        {
            // Reads from the current Instance, so it must run before that instance is freed.
            return NativeRDP.GetLastError(Instance);
        }

        /// <summary>
        /// Cache of instance and this class, used from the threads of all sessions
        /// </summary>
        private static readonly ConcurrentDictionary<IntPtr, RDPSession> SessionsByInstance = new ConcurrentDictionary<IntPtr, RDPSession>();

        /// <summary>
        /// Native callback for certificate verification
        /// </summary>
        /// <returns></returns>
        private int OnVerifyX509CertificateCallback(IntPtr instance, IntPtr data, int length, string hostname, int port, uint flags)
        {
            // Unregistered instances get 0.
            if (!SessionsByInstance.ContainsKey(instance))
                return 0;
            // Returns 1 when this session's authentication level is SSL, None or Negotiate, and 0
            // for any other level. The certificate data, host name, port and flags are not
            // examined.
            if (Configuration.AuthentificationLevel == AuthentificationLevel.RDPAuth_SSL || Configuration.AuthentificationLevel == AuthentificationLevel.RDPAuth_None)
                return 1;
            if (Configuration.AuthentificationLevel == AuthentificationLevel.RDPAuth_Negotiate)
                return 1;
            return 0;
        }

        /// <summary>
        /// Native callback called when the server asks for credentials
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        private static bool OnAuthenticateCallback(IntPtr instance, ref string username, ref string password, ref string domain)
        {
            // Returns true for any registered instance without writing the ref parameters, so
            // username, password and domain come back unchanged.
            return SessionsByInstance.ContainsKey(instance);
        }

        /// <summary>
        /// Native Callback called when a clipboard update is sent by the server
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        private static void OnClipboardUpdateCallback(IntPtr instance, IntPtr buffer, int length)
        {
            // A null buffer or an unregistered instance is ignored.
            if (!SessionsByInstance.ContainsKey(instance) || buffer == IntPtr.Zero)
                return;

            var Session = SessionsByInstance[instance];

            if (Session == null)
                return;

            // PtrToStringAuto reads length characters in the platform's default character format;
            // a null result is ignored.
            var str = Marshal.PtrToStringAuto(buffer, length);

            if (str == null)
                return;

            // The result is cut to at most length characters, so a 10-character string with length
            // 8 keeps its first 8, while a shorter string is kept whole before it goes to
            // ServerClipboardChanged.
            var str2 = str.Substring(0, str.Length > length ? length : str.Length);

            Session.ServerClipboardChanged?.Invoke(str2);
        }

        /// <summary>
        /// Native Callback called when a desktop size has been negotiated due to smart sizing. Return the new buffer where the rdp content will be written.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private static IntPtr OnDesktopSizeChangedCallback(IntPtr instance, int width, int height)
        {
            // An unregistered instance gets IntPtr.Zero instead of a buffer handle.
            if (!SessionsByInstance.ContainsKey(instance))
                return IntPtr.Zero;
            var session = SessionsByInstance[instance];
            // The Width setter rounds an odd width up, so for 1365 x 768 the new buffer is 1366 *
            // 768 * 4 = 4,196,352 bytes, while OnDesktopSizeChanged still receives the raw 1365.
            session.Width = width;
            session.Height = height;

            // The old buffer is disposed before the new one is created. The update thread re-reads
            // MemoryBuffer on every loop, so it passes the replacement on its next
            // CheckEventHandles call.
            session.MemoryBuffer.Dispose();
            session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(session.Width * session.Height * 4);

            session.OnDesktopSizeChanged?.Invoke(width, height);

            // The native layer receives the new handle as its write target.
            return session.MemoryBuffer.Handle;
        }

        /// <summary>
        /// Native Callback called when a error occurs, and the RDP session need to be terminated
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="code"></param>
        private static void OnErrorCallback(IntPtr instance, int code)
        {
            // Forwards the native error code unchanged to the session's ErrorCodeReceived handler,
            // if one is set.
            SessionsByInstance[instance]?.ErrorCodeReceived?.Invoke(code);
        }

        /// <summary>
        /// Native callback called when a rectangle is updated and need to be redrawn. Will always be called on the updatethread.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private static void OnRegionUpdatedCallback(IntPtr instance, int x, int y, int width, int height)
        {
            if (!SessionsByInstance.ContainsKey(instance))
                return;
            // Forwards the rectangle unchanged; because Disconnect clears OnRegionUpdated, updates
            // that arrive after it go nowhere.
            SessionsByInstance[instance].OnRegionUpdated?.Invoke(x, y, width, height);
        }

        /// <summary>
        /// Native callback called when a new mouse pointer should be created
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="hotX"></param>
        /// <param name="hotY"></param>
        private static void OnNewCursorCallback(IntPtr instance, uint id, IntPtr data, int x, int y, int w, int h, int hotX, int hotY)
        {
            if (!SessionsByInstance.ContainsKey(instance))
                return;
            // All cursor data, including the raw data pointer, is passed straight to OnNewCursor;
            // the same id type is later handed to the set and free callbacks.
            SessionsByInstance[instance].OnNewCursor?.Invoke(id, data, x, y, w, h, hotX, hotY);
        }

        /// <summary>
        /// Native callback called when the mouse pointer should revert to the default one
        /// </summary>
        /// <param name="instance"></param>
        private static void OnDefaultCursorCallback(IntPtr instance)
        {
            if (!SessionsByInstance.ContainsKey(instance))
                return;
            // Unregistered instances and a missing handler are ignored.
            SessionsByInstance[instance].OnDefaultCursor?.Invoke();
        }

        /// <summary>
        /// Native callback called when the mouse pointer should be changed
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="id"></param>
        private static void OnSetCursorCallback(IntPtr instance, uint id)
        {
            if (!SessionsByInstance.ContainsKey(instance))
                return;
            // Passes the id unchanged to OnSetCursor.
            SessionsByInstance[instance].OnSetCursor?.Invoke(id);
        }

        /// <summary>
        /// Native callback called when a mouse pointer should be destroyed
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static IntPtr OnFreeCursorCallback(IntPtr instance, uint id)
        {
            if (!SessionsByInstance.ContainsKey(instance))
                return IntPtr.Zero;
            // The handler's returned pointer goes back to native code; an unregistered instance
            // and a missing handler both give IntPtr.Zero.
            return SessionsByInstance[instance].OnFreeCursor?.Invoke(id) ?? IntPtr.Zero;
        }

        /// <summary>
        /// Build the list of keys that must not be sent through unicode transmission
        /// </summary>
        private void BuildUnicodeExcludeList()
        {
            // Editing, navigation, function, keypad, lock and modifier keys are always sent as
            // scan codes, even in unicode mode. Home and End are added twice, which the HashSet
            // ignores.
            ExcludedUnicodeKeys.Add(Key.BackSpace);
            ExcludedUnicodeKeys.Add(Key.Left);
            ExcludedUnicodeKeys.Add(Key.Up);
            ExcludedUnicodeKeys.Add(Key.Right);
            ExcludedUnicodeKeys.Add(Key.Down);
            ExcludedUnicodeKeys.Add(Key.Insert);
            ExcludedUnicodeKeys.Add(Key.Home);
            ExcludedUnicodeKeys.Add(Key.Prior);
            ExcludedUnicodeKeys.Add(Key.Delete);
            ExcludedUnicodeKeys.Add(Key.End);
            ExcludedUnicodeKeys.Add(Key.Next);
            ExcludedUnicodeKeys.Add(Key.Print);
            ExcludedUnicodeKeys.Add(Key.Key_3270_PrintScreen);
            ExcludedUnicodeKeys.Add(Key.Scroll_Lock);
            ExcludedUnicodeKeys.Add(Key.Break);
            ExcludedUnicodeKeys.Add(Key.Pause);
            ExcludedUnicodeKeys.Add(Key.Home);
            ExcludedUnicodeKeys.Add(Key.End);
            ExcludedUnicodeKeys.Add(Key.Num_Lock);
            ExcludedUnicodeKeys.Add(Key.Tab);
            ExcludedUnicodeKeys.Add(Key.Return);
            ExcludedUnicodeKeys.Add(Key.Escape);
            ExcludedUnicodeKeys.Add(Key.F1);
            ExcludedUnicodeKeys.Add(Key.F2);
            ExcludedUnicodeKeys.Add(Key.F3);
            ExcludedUnicodeKeys.Add(Key.F4);
            ExcludedUnicodeKeys.Add(Key.F5);
            ExcludedUnicodeKeys.Add(Key.F6);
            ExcludedUnicodeKeys.Add(Key.F7);
            ExcludedUnicodeKeys.Add(Key.F8);
            ExcludedUnicodeKeys.Add(Key.F9);
            ExcludedUnicodeKeys.Add(Key.F10);
            ExcludedUnicodeKeys.Add(Key.F11);
            ExcludedUnicodeKeys.Add(Key.F12);
            ExcludedUnicodeKeys.Add(Key.KP_Enter);
            ExcludedUnicodeKeys.Add(Key.KP_Add);
            ExcludedUnicodeKeys.Add(Key.KP_Subtract);
            ExcludedUnicodeKeys.Add(Key.KP_Multiply);
            ExcludedUnicodeKeys.Add(Key.KP_Divide);
            ExcludedUnicodeKeys.Add(Key.KP_Decimal);
            ExcludedUnicodeKeys.Add(Key.KP_0);
            ExcludedUnicodeKeys.Add(Key.KP_1);
            ExcludedUnicodeKeys.Add(Key.KP_2);
            ExcludedUnicodeKeys.Add(Key.KP_3);
            ExcludedUnicodeKeys.Add(Key.KP_4);
            ExcludedUnicodeKeys.Add(Key.KP_5);
            ExcludedUnicodeKeys.Add(Key.KP_6);
            ExcludedUnicodeKeys.Add(Key.KP_7);
            ExcludedUnicodeKeys.Add(Key.KP_8);
            ExcludedUnicodeKeys.Add(Key.KP_9);
            ExcludedUnicodeKeys.Add(Key.KP_Begin);
            ExcludedUnicodeKeys.Add(Key.KP_Home);
            ExcludedUnicodeKeys.Add(Key.KP_Up);
            ExcludedUnicodeKeys.Add(Key.KP_Page_Up);
            ExcludedUnicodeKeys.Add(Key.KP_Left);
            ExcludedUnicodeKeys.Add(Key.KP_Right);
            ExcludedUnicodeKeys.Add(Key.KP_End);
            ExcludedUnicodeKeys.Add(Key.KP_Down);
            ExcludedUnicodeKeys.Add(Key.KP_Page_Down);
            ExcludedUnicodeKeys.Add(Key.KP_Insert);
            ExcludedUnicodeKeys.Add(Key.KP_Delete);
            ExcludedUnicodeKeys.Add(Key.Control_L);
            ExcludedUnicodeKeys.Add(Key.Control_R);
            ExcludedUnicodeKeys.Add(Key.Shift_L);
            ExcludedUnicodeKeys.Add(Key.Shift_R);
            ExcludedUnicodeKeys.Add(Key.Alt_L);
            ExcludedUnicodeKeys.Add(Key.Alt_R);
            ExcludedUnicodeKeys.Add(Key.Super_L);
            ExcludedUnicodeKeys.Add(Key.Super_R);
            ExcludedUnicodeKeys.Add(Key.Caps_Lock);
        }

        /// <summary>
        /// Start the session update thread that will check when a region need to be updated
        /// </summary>
        public void StartUpdateProcess()
        {
            // IsRunning is set before the thread starts so that its loop does not exit at once.
            // Call this only after Connect returned 0, because the thread looks the instance up in
            // SessionsByInstance.
            IsRunning = true;
            // Each call starts a new foreground thread at highest priority; because it is a
            // foreground thread, it keeps the process alive until its loop ends.
            var updatethread = new Thread(UpdateProcess)
            {
                Priority = ThreadPriority.Highest
            };
            // The instance pointer is passed by value, so the thread keeps it as its map key even
            // after Instance is zeroed.
            updatethread.Start(Instance);
        }

        /// <summary>
        /// Thread used to cleanup the rdp session when it ends or is the session update that check for region update
        /// </summary>
        /// <param name="param"></param>
        private void UpdateProcess(object param)
        {
            IntPtr Instance = (IntPtr)param;
            // With no registered sessions at all, the thread exits without doing any cleanup.
            if (SessionsByInstance == null || SessionsByInstance.Count <= 0)
                return;

            // The ConcurrentDictionary indexer throws for a pointer that was never registered,
            // which is why Connect must have succeeded first.
            var SessionInstance = SessionsByInstance[Instance]; //Retrieve the updated instance (will change with smart sizing)


            while (SessionInstance.IsRunning) //As long as the session is running, process the ongoing events and refresh the buffer display
            {
                // Waits on the native instance, then CheckEventHandles processes its events into
                // the current buffer; a result of zero or less ends the loop even while IsRunning
                // is still true.
                NativeRDP.WaitForSingleObject(SessionInstance.Instance);

                if (NativeRDP.CheckEventHandles(SessionInstance.Instance, SessionInstance.MemoryBuffer.Handle) <= 0)
                    break;
            }

            // IsRunning is still true here only when the native side ended the loop; Disconnect
            // then clears the handlers and the flag so that input calls stop.
            if (SessionInstance.IsRunning)
                Disconnect();

            //Desconnect and cleanup the native instance
            try
            {
                // Any exception from the native disconnect or free is swallowed, so unregistering,
                // buffer disposal and OnDisconnectionCompleted still run. Zeroing Instance makes
                // every input method return early.
                NativeRDP.Disconnect(SessionInstance.Instance);
                NativeRDP.FreeInstance(SessionInstance.Instance);
                SessionInstance.Instance = IntPtr.Zero;
            }
            catch
            {
                //Ignored
            }


            // Removal uses the pointer captured at thread start, because SessionInstance.Instance
            // may already be zero.
            SessionsByInstance.TryRemove(Instance, out _);

            
            // Under the buffer's lock: the renderer may be drawing from it on the UI thread.
            var buffer = SessionInstance.MemoryBuffer;
            // MemoryBuffer is read once here, so the buffer disposed is the latest one, including
            // any buffer swapped in by a desktop size change.
            if (buffer != null)
                lock (buffer.Lock)
                    buffer.Dispose();
            // Raised last, after the instance is freed and the buffer disposed, so handlers see a
            // fully torn-down session.
            OnDisconnectionCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Represents a display object for the Preconnection Pdu EX.
    /// Can be obtained from a desktop pdu or be constructed.
    /// Note that this struct is 33 bytes, so beware for alignments.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Display2
    {
        /// <summary>
        /// The backing scale factor. The minimum value is 1.0, and the value MUST be rounded to 2 decimal places.
        /// This value MUST be 1.0 if the scaleFactor field in the parent Preconnection PDU V2 BLOB is 100.
        /// Valid values are:
        ///		100	1.0
        ///		140	1.4
        ///		150	1.5
        ///		180	1.8
        ///		200	2.0
        /// </summary>
        public double backingScaleFactor;

        /// <summary>
        /// The display scale factor. The minimum value is 1.0, and the value MUST be rounded to 2 decimal places.
        /// This value MUST be equal to the backingScaleFactor.
        /// A custom client could provide custom display scale factor.
        /// </summary>
        public double displayScaleFactor;

        /// <summary>
        /// The display identifier of the display. A value of zero indicates invalid identifier, while a nonzero value represents a unique identifier of the display.
        /// Microsoft advises that even if there are no other displays, this value MUST be nonzero.
        /// </summary>
        public uint displayId;

        /// <summary>
        /// Offset from the virtual desktop to the top of the physical monitor area.
        /// </summary>
        public short displayTop;

        /// <summary>
        /// Offset from the virtual desktop to the left of the physical monitor area.
        /// </summary>
        public short displayLeft;

        /// <summary>
        /// Offset from the virtual desktop to the bottom of the physical monitor area.
        /// </summary>
        public short displayBottom;

        /// <summary>
        /// Offset from the virtual desktop to the right of the physical monitor area.
        /// </summary>
        public short displayRight;

        /// <summary>
        /// Offset from the virtual desktop to the top of the desktop area.
        /// </summary>
        public short backingTop;

        /// <summary>
        /// Offset from the virtual desktop to the left of the desktop area.
        /// </summary>
        public short backingLeft;

        /// <summary>
        /// Offset from the virtual desktop to the bottom of the desktop area.
        /// </summary>
        public short backingBottom;

        /// <summary>
        /// Offset from the virtual desktop to the right of the desktop area.
        /// </summary>
        public short backingRight;

        /// <summary>
        /// Forced to 0.
        /// </summary>
        public uint displayFlags;

        /// <summary>
        /// The pixel format of the display. Present in Preconnection V2 only.
        ///		WND_PF_CUSTOM	 -4	A custom RDPClient-specific pixel format.
        ///		WND_PF_HANDLE	 -3	This value indicates that the rendering target is a graphics context.
        ///		WND_PF_DEFAULT	 -2	The preconnection PDU does not provide pixel format information.
        ///		WND_PF_NULL	     -1	The rendering target has no pixel format (used by a headless RDPClient).
        ///		WND_PF_4BPP		  4	4 bits per pixel.
        ///		WND_PF_8BPP		  8	8 bits per pixel.
        ///		WND_PF_16BPP	 16	16 bits per pixel.
        ///		WND_PF_24BPP	 24	24 bits per pixel.
        ///		WND_PF_32BPP	 32	32 bits per pixel.
        /// </summary>
        public PixelFormat pixelFormat;

        /// <summary>
        /// Width of the display
        /// </summary>
        /// <returns>backingRight - backingLeft</returns>
        public int Width => backingRight - backingLeft;

        /// <summary>
        /// Height of the display
        /// </summary>
        /// <returns>backingBottom - backingTop</returns>
        public int Height => backingBottom - backingTop;

        /// <summary>
        /// Indicate whether the display is the primary display.
        /// </summary>
        /// <returns>A boolean value: true if the display is the primary display, false otherwise</returns>
        public bool IsPrimary => (displayFlags & (uint)1) != 0U;
    }
}
