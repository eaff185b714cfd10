/*
 * Drives a native VNC or Apple Remote Desktop client through a context handle. Connect builds the
 * context and registers static native callbacks, then adds the session to a static map keyed by
 * that handle so the callbacks can find their instance. On success it allocates a
 * 4-bytes-per-pixel buffer. StartUpdateProcess then runs a high-priority thread that waits for
 * native events and binds the buffer before dispatching them under the buffer's lock. When the
 * resolution changes, that thread allocates a new buffer. Disconnect clears IsRunning; the
 * thread's loop ends, removes the map entry, disconnects natively and disposes the buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.NativeSessions
{
    public delegate void DesktopSizeChanged(int width, int height);

    public class VNCSession : IVNCSession
    {
        /// <summary>
        /// Byte values passed to SetConnectionMode to pick the Apple Remote Desktop or the plain
        /// VNC protocol.
        /// </summary>
        private const byte CONNECTION_MODE_ARD = 2;
        private const byte CONNECTION_MODE_VNC = 1;
        
        /// <summary>
        /// Static callbacks receive only the native context pointer, so this map resolves it back
        /// to the owning session. Every access goes through SessionsLock because the update thread
        /// and Connect both touch it.
        /// </summary>
        private static readonly Dictionary<IntPtr, VNCSession> SessionsByContext = 
            new Dictionary<IntPtr, VNCSession>();

        private static readonly object SessionsLock = new object();

        /// <summary>
        /// Holding each delegate in an instance field keeps it reachable for as long as the session
        /// is. Native code keeps only a function pointer, which does not keep the delegate alive.
        /// </summary>
        private ARDNativeAPI.DisplayInfo2Callback displayInfoCallback;
        private ARDNativeAPI.RegionUpdatedCallback regionUpdatedCallback;
        private ARDNativeAPI.VncDisplayChangeCallback vncDisplayChangeCallback;
        private ARDNativeAPI.ServerClipboardCallback serverClipboardCallback;
        private ARDNativeAPI.VncVerifyCertificateCallback verifyCertificateCallback;
        
        /// <summary>
        /// Last display layout reported in ARD mode. The next report compares its selected
        /// display's size against this one.
        /// </summary>
        private DisplayInfo2 displayInfo;

        /// <summary>
        /// Index into displayInfo.displays of the chosen screen; -1 means none chosen yet.
        /// </summary>
        private int currentScreenIndex = -1;
        /// <summary>
        /// Raised by the ARD display callback and cleared by the update loop, which then
        /// reallocates the buffer.
        /// </summary>
        private bool resolutionChanged;

        public VNCConfiguration Configuration { get; set; }
        
        public DesktopSizeChanged DesktopSizeChanged { get; set; }
        
        public int Height { get; private set; }
        
        public bool IsRunning { get; private set; }
        
        public IMemoryBuffer MemoryBuffer { get; private set; }
        
        public int Width { get; private set; }
        
        public RegionUpdated RegionUpdated { get; set; }
        
        public ServerClipboardChanged ServerClipboardChanged { get; set; }
        
        public VerifyCertificate VerifyCertificate { get; set; }
        
        /// <summary>
        /// Native handle, IntPtr.Zero until Connect creates it.
        /// </summary>
        private IntPtr Context { get; set; }

        /// <summary>
        /// Cancel the initializing process
        /// </summary>
        public void Cancel()
        {
            // Before Connect there is no native context to cancel.
            if (Context == IntPtr.Zero)
            {
                return;
            }

            ARDNativeAPI.Cancel(Context);
        }

        /// <summary>
        /// Connect the session to the remote VNC server
        /// </summary>
        public int Connect()
        {
            Context = ARDNativeAPI.CreateContext(
                Configuration.Host,
                Configuration.Port,
                Configuration.Username,
                StringUtils.FromSecureString(Configuration.Password),
                false
            );

            // Delegates are stored in fields before their function pointers are handed to native
            // code.
            this.regionUpdatedCallback = VNCSession.RegionUpdatedCallback;
            this.serverClipboardCallback = VNCSession.ServerClipboardCallback;
            this.verifyCertificateCallback = VNCSession.VerifyCertificateCallback;

            // Region updates are registered in both modes. Certificate verification is registered
            // only in plain VNC mode, and the session-select and quality settings only in ARD
            // mode.
            ARDNativeAPI.SetOnRegionUpdated(this.Context, this.regionUpdatedCallback);
            ARDNativeAPI.SetSecurityType(this.Context, this.Configuration.AuthenticationType);
            ARDNativeAPI.SetVncPreferredEncoding(this.Context, (uint) this.Configuration.Encoding);
            
            if (!string.IsNullOrEmpty(this.Configuration.ProxyHostName))
            {
                ARDNativeAPI.SetProxyHostname(this.Context, this.Configuration.ProxyHostName);
            }            
            
            // ARD reports displays through a multi-display callback, whereas plain VNC reports a
            // single size change.
            if (Configuration.IsAppleRemoteDesktop)
            {               
                displayInfoCallback = VNCSession.OnDisplayInfoCallback;
                
                ARDNativeAPI.SetConnectionMode(this.Context, CONNECTION_MODE_ARD);
                ARDNativeAPI.SetQualityMode(this.Context, Configuration.Quality);
                ARDNativeAPI.SetOnDisplayInfo(Context, displayInfoCallback);
                ARDNativeAPI.SetOnServerClipboard(this.Context, this.serverClipboardCallback);
                ARDNativeAPI.SetSessionSelectRequestType(this.Context, (uint)this.Configuration.SessionSelectRequestType);
            }
            else
            {
                vncDisplayChangeCallback = VNCSession.VncDisplayChangeCallback;

                ARDNativeAPI.SetConnectionMode(this.Context, CONNECTION_MODE_VNC);
                ARDNativeAPI.SetOnVncDisplayChange(this.Context, this.vncDisplayChangeCallback);
                ARDNativeAPI.SetOnVncServerServerCutText(this.Context, this.serverClipboardCallback);
                ARDNativeAPI.SetOnVncVerifyCertificate(this.Context, this.verifyCertificateCallback);
            }

            // The session is registered before the native Connect, so any callback raised during
            // connection already finds it. Without the entry, VerifyCertificateCallback would
            // answer -1.
            lock (VNCSession.SessionsLock)
            {
                VNCSession.SessionsByContext.Add(this.Context, this);
            }
            
            var result = ARDNativeAPI.Connect(Context);

            // Any negative native result becomes -1 after the map entry is removed and the native
            // side is disconnected.
            if (result < 0)
            {
                lock (VNCSession.SessionsLock)
                {
                    VNCSession.SessionsByContext.Remove(this.Context);
                }
                ARDNativeAPI.Disconnect(this.Context);

                return -1;
            }

            this.Width = (int) ARDNativeAPI.GetServerWidth(this.Context);
            this.Height = (int) ARDNativeAPI.GetServerHeight(this.Context);

            // Four bytes per pixel: for example, 1920 × 1080 × 4 = 8,294,400 bytes.
            this.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(
                this.Width * this.Height * 4
            );

            return 0;
        }

        /// <summary>
        /// Disconnect the session from the remote VNC server
        /// </summary>
        public void Disconnect()
        {
            // Handlers are cleared first, even when the loop never started, so no further events
            // reach the caller.
            this.RegionUpdated = null;
            this.DesktopSizeChanged = null;
            this.ServerClipboardChanged = null;

            if (!this.IsRunning)
            {
                return;
            }

            // The update thread, not this method, disconnects natively and disposes the buffer
            // once its loop sees IsRunning false.
            this.IsRunning = false;
            
            if (Context == IntPtr.Zero)
            {
                return;
            }

            ARDNativeAPI.RequestFramebufferUpdate(Context, false);
        }

        /// <summary>
        /// Start the screen updates for the current VNC session
        /// </summary>
        public void StartUpdateProcess()
        {
            // IsRunning must be true before the thread starts, or the loop would exit at its first
            // check. Connect must have succeeded so the context is in the map.
            IsRunning = true;

            new Thread(this.UpdateProcess)
            {
                Priority = ThreadPriority.Highest
            }.Start(this.Context);
        }

        public void SendClipboard(string text)
        {
            // Null text is dropped; the length passed is the UTF-16 character count.
            if (text == null)
            {
                return;
            }

            ARDNativeAPI.SendClipboard(this.Context, text, text.Length);
        }

        public void SendKeyboardInput(uint keysym, bool down)
        {
            // View-only sessions silently drop all keyboard and mouse input.
            if (this.Configuration.ViewOnly)
            {
                return;
            }
            
            ARDNativeAPI.SendKeyboardInput(
               this.Context,
               0,
               keysym,
               down
           );
        }

        public void SendMouseInput(int mask, int x, int y)
        {
            if (this.Configuration.ViewOnly)
            {
                return;
            }
            
            // Callers must keep mask within 0..255 and coordinates within 0..65535, since these
            // casts keep only the low bits.
            ARDNativeAPI.SendMouseInput(
                this.Context,
                (byte) mask,
                (ushort) x,
                (ushort) y
            );
        }

        /// <summary>
        /// Builds the table shown by the screen-selection prompt, one row per display with a
        /// 1-based number. Values are added in column order: number, primary flag, height, width.
        /// </summary>
        private static DataTable GetDataTableDisplayInfos(ushort numOfDisplays, Display2[] displayInfos)
        {
            var dt = new DataTable();
            dt.Columns.Add(new DataColumn("DisplayNo"));
            dt.Columns.Add(new DataColumn("IsPrimary"));
            dt.Columns.Add(new DataColumn("Height"));
            dt.Columns.Add(new DataColumn("Width"));

            for (var i = 0; i < numOfDisplays; i++)
            {
                var row = i + 1;
                var primary = displayInfos[i].IsPrimary;
                var width = displayInfos[i].Width;
                var height = displayInfos[i].Height;


                dt.Rows.Add(new object[]
                {
                    row.ToString(),
                    primary.ToString(),
                    height.ToString(),
                    width.ToString()
                });
            }

            return dt;
        }

        /// <summary>
        /// ARD display callback: chooses a display index from the configured mode, flags a
        /// resolution change and returns the chosen displayId. It returns 0 when no session or no
        /// display is found.
        /// </summary>
        private static uint OnDisplayInfoCallback(IntPtr context, IntPtr updateRect, IntPtr displayInfo2) 
        {
            int displayIndex = -1;

            var session = VNCSession.FindSession(context);

            if (session == null)
            {
                return 0;
            }
            
            DisplayInfo2 displayInfo = (DisplayInfo2) Marshal.PtrToStructure(
                displayInfo2,
                typeof(DisplayInfo2)
            );

            // Caps the count at the array length so indexing stays in bounds; for example, a
            // reported 30 displays with a 25-entry array gives 25.
            var numOfDisplays = (ushort) Math.Min(
                (int) displayInfo.numberOfDisplays,
                displayInfo.displays?.Length ?? 0
            );

            if (numOfDisplays == 0)
            {
                return 0;
            }
            
            var selectDisplayMode = session.Configuration.DisplayMode;
            
            if (selectDisplayMode == VNCSelectDisplayMode.Default)
            {
                //Signifies that we couldn't get a value from the DataSource so we use what's in the preferences
                selectDisplayMode = OptionService.DefaultVNCSelectDisplayMode;
            }
            
            switch (selectDisplayMode)
            {
                case VNCSelectDisplayMode.Auto:
                    // Auto uses the configured index only when it is in range; otherwise selection
                    // falls through to the primary display.
                    if (session.Configuration.SelectDisplayIndex < numOfDisplays)
                    {
                        displayIndex = session.Configuration.SelectDisplayIndex;
                    }
                    break;
                case VNCSelectDisplayMode.Prompt:

                    // Prompt reuses a still-valid earlier choice and picks a lone display
                    // directly. Only with several displays and no valid choice does it ask the
                    // user through the UI thread, whose lambda writes displayIndex.
                    if (session.currentScreenIndex != -1 &&
                        session.currentScreenIndex < numOfDisplays)
                    {
                        displayIndex = session.currentScreenIndex;
                    }
                    else if (numOfDisplays == 1)
                    {
                        displayIndex = 0;
                    }
                    else
                    {
                        var dt = VNCSession.GetDataTableDisplayInfos(numOfDisplays, displayInfo.displays);                
                        ThreadManager.Invoke(() => { displayIndex = UIService.ShowSelectScreenDisplay(dt); }, false, false);
                    }
                    break;
            }
            
            // If no display is primary, displayIndex stays -1 and no screen is selected.
            if (displayIndex == -1)
            {
                //Fallback on primary display
                for (int i = 0; i < numOfDisplays; i++)
                {
                    if (displayInfo.displays[i].IsPrimary)
                    {
                        displayIndex = i;
                        break;
                    }
                }
            }
            
            if (displayIndex > -1)
            {
                //populate fields to determine if resolution has changed.
                int oldWidth = session.displayInfo.numberOfDisplays == 0 || session.currentScreenIndex < 0 ?
                    0 :
                    session.displayInfo.displays[session.currentScreenIndex].Width;
                int oldHeight = session.displayInfo.numberOfDisplays == 0 || session.currentScreenIndex < 0 ?
                    0 :
                    session.displayInfo.displays[session.currentScreenIndex].Height;

                Display2 newDisplayInfo = displayInfo.displays[displayIndex];
                if (oldWidth != newDisplayInfo.Width || oldHeight != newDisplayInfo.Height)
                {
                    session.resolutionChanged = true;
                }
            }
            
            // The layout and index are stored even when the index is -1, so the next report
            // compares against "no selection".
            session.displayInfo = displayInfo;
            session.currentScreenIndex = displayIndex;

            if (displayIndex <= -1)
            {
                return 0;
            }
            
            return displayInfo.displays[displayIndex].displayId;
        }

        private static void RegionUpdatedCallback(IntPtr context, int x, int y, int width, int height)
        {
            var session = VNCSession.FindSession(context);

            if (session == null)
            {
                return;
            }

            session.RegionUpdated?.Invoke(x, y, width, height);
        }
        
        /// <summary>
        /// Clipboard text from the server is forwarded unless the session is unknown or clipboard
        /// sharing is disabled in its configuration.
        /// </summary>
        private static void ServerClipboardCallback(IntPtr context, IntPtr ptr, int length)
        {
            VNCSession session = VNCSession.FindSession(context);

            if (session == null)
            {
                return;
            }
            
            if (session.Configuration.DisableClipboard)
            {
                return;
            }

            string text = Marshal.PtrToStringAuto(ptr, length);

            if (text == null)
            {
                return;
            }
            
            // Trims the decoded string to at most length characters before handing it on.
            string value = text.Substring(0, text.Length > length ? length : text.Length);

            session.ServerClipboardChanged?.Invoke(value);
        }

        /// <summary>
        /// Returns -1 when the session is unknown or no verifier is set; otherwise returns the
        /// verifier's own result.
        /// </summary>
        private static int VerifyCertificateCallback(IntPtr context, IntPtr data, int size)
        {
            var session = VNCSession.FindSession(context);

            if (session == null)
            {
                return -1;
            }

            return session.VerifyCertificate?.Invoke(data, size) ?? -1;
        }

        private static void VncDisplayChangeCallback(IntPtr context, IntPtr updateRect)
        {
           // Reached from within CheckEventHandles while UpdateProcess holds the old buffer's
           // lock. The old buffer is disposed by UpdateProcess once CheckEventHandles returns.
           var session = VNCSession.FindSession(context);

           if (session == null)
           {
               return;
           }

           // The new buffer is assigned before DesktopSizeChanged fires, so handlers already see
           // the resized buffer.
           session.Width = (int)ARDNativeAPI.GetServerWidth(session.Context);
           session.Height = (int)ARDNativeAPI.GetServerHeight(session.Context);


           session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(
               session.Width * session.Height * 4
           );

           session.DesktopSizeChanged?.Invoke(session.Width, session.Height);
        }

        /// <summary>
        /// Returns null for a context that was never registered or has already been removed, which
        /// makes each callback a no-op.
        /// </summary>
        private static VNCSession FindSession(IntPtr context)
        {
            lock (VNCSession.SessionsLock)
            {
                VNCSession session;
                return VNCSession.SessionsByContext.TryGetValue(context, out session) ? session : null;
            }
        }

        /// <summary>
        /// Tells native code which memory to draw into. It runs on every pass because the buffer
        /// object can be replaced between passes.
        /// </summary>
        private void SetDisplayBuffer()
        {
            ARDNativeAPI.SetDisplayBuffer(this.Context, this.MemoryBuffer.Handle);
        }

        private void UpdateProcess(object param)
        {
            var context = (IntPtr) param;

            VNCSession session;
            lock (VNCSession.SessionsLock)
            {
                // With an empty map the thread ends at once. Otherwise the indexer throws if this
                // context is missing.
                if (VNCSession.SessionsByContext == null ||
                    VNCSession.SessionsByContext.Count <= 0)
                {
                    return;
                }

                session = VNCSession.SessionsByContext[context];
            }

            while (session.IsRunning)
            {
                // Blocks until the native side signals pending events for this context.
                ARDNativeAPI.WaitForSingleOjbect(session.Context);

                int code;

                // Capturing the buffer locally ensures the same object is locked, compared and, if
                // replaced, disposed.
                var buffer = session.MemoryBuffer;
                lock (buffer.Lock)
                {
                    session.SetDisplayBuffer();
                    code = ARDNativeAPI.CheckEventHandles(session.Context);

                    // The display change callback may have replaced the buffer during the call.
                    if (!ReferenceEquals(buffer, session.MemoryBuffer))
                    {
                        buffer.Dispose();
                    }
                }

                // A negative result from event handling ends the loop and runs the cleanup below.
                if (code < 0)
                {
                    break;
                }

                // ARD resize path: the new buffer is published before the old one is disposed.
                // Disposal happens under the old buffer's lock, so a reader holding that lock
                // finishes first.
                if (session.resolutionChanged)
                {
                    session.resolutionChanged = false;
                    session.Width = (int)ARDNativeAPI.GetServerWidth(session.Context);
                    session.Height = (int)ARDNativeAPI.GetServerHeight(session.Context);

                    var oldBuffer = session.MemoryBuffer;
                    session.MemoryBuffer = UnmanagedMemoryBuffer.NewInstance(
                        session.Width * session.Height * 4
                    );

                    lock (oldBuffer.Lock)
                    {
                        oldBuffer.Dispose();
                    }

                    session.DesktopSizeChanged?.Invoke(session.Width, session.Height);
                }
            }
            
            // Removing the entry first makes any later callback for this context find no session.
            lock (VNCSession.SessionsLock)
            {
                if (VNCSession.SessionsByContext.ContainsKey(this.Context))
                {
                    VNCSession.SessionsByContext.Remove(this.Context);
                }
            }

            // Exceptions from the native disconnect are swallowed so that buffer disposal below
            // still runs.
            try
            {
                ARDNativeAPI.Disconnect(session.Context);
            }
            catch
            {
                // ignored
            }
            
            session.MemoryBuffer?.Dispose();
        }
    }
}
