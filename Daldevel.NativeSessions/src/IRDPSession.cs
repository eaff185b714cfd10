/*
 * Defines a byte-packed display-information layout, a callback for integer error codes, and the
 * contract for an RDP session. The contract covers a settable configuration, a shared pixel
 * buffer, and callbacks for cursor, region, desktop-size, disconnection and clipboard events. It
 * also covers keyboard, mouse and clipboard input and an integer-returning Connect.
 */
using System.Runtime.InteropServices;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Backend;
using Daldevel.Utils;
using Gdk;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Pack = 1 removes padding between fields, so the marshalled layout matches a byte-exact
    /// native structure field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DisplayInfo2
    {
        public ushort version;
        public ushort globalDisplayWidth;
        public ushort globalDisplayHeight;
        public ushort globalBackingWidth;
        public ushort globalBackingHeight;
        public int displayId;
        public uint displayFlags;
        public ushort numberOfDisplays;
        /// <summary>
        /// The array always has 25 entries whatever numberOfDisplays says, so readers must cap any
        /// loop at the array length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
        public Display2[] displays;
    }

    public delegate void ErrorCodeReceived(int code);

    public interface IRDPSession : ISession
    {
        RDPConfiguration Configuration { get; set; }
        
        IMemoryBuffer MemoryBuffer { get; }

        OnDefaultCursor OnDefaultCursor { get; set; }
        
        OnDisconnectionCompleted OnDisconnectionCompleted { get; set; }
        
        DesktopSizeChanged OnDesktopSizeChanged { get; set; }
        
        OnFreeCursor OnFreeCursor { get; set; }
        
        ErrorCodeReceived ErrorCodeReceived { get; set; }
        
        OnNewCursor OnNewCursor { get; set; }
        
        OnSetCursor OnSetCursor { get; set; }
        
        RegionUpdated OnRegionUpdated { get; set; }
        
        /// <summary>
        /// Set-only: callers can register a clipboard handler but cannot read it back through this
        /// interface.
        /// </summary>
        ServerClipboardChanged ServerClipboardChanged { set; }
        
        int Width { get; set; }
        
        int Height { get; set; }
        
        void Disconnect();

        void StartUpdateProcess();

        void SendKeyboardInput(EventKey evnt, bool down);

        void SendKeyboardInput(uint scanCode, int flags);

        void SendKeyboardInput(uint key, bool down);

        void SendKeyboardInput(char unicodeChar);

        void SendMouseInput(int flags, int x, int y);

        void SendClipboard(string text);

        int Connect();
    }
}
