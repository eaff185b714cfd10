// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// A viewer's session with a Wayk host. The stand-in has no protocol: Connect fails with the
    /// status NativeNow.StatusNotAvailable, whose text says so, and no event is raised.
    /// </summary>
    public class NowSharee : IDisposable
    {
        public NowSharee(NowSettings settings)
        {
            this.Settings = settings;
        }

        public delegate bool OnAssociateInfoHandler(string message, int flags);

        public delegate void OnChannelOpenHandler(NowSharee sharee, NowChannel channel);

        public delegate void OnGraphicsUpdateHandler(NowSharee sharee, NowGraphicsUpdateEventArgs graphics);

        public delegate void OnTerminatedHandler(bool passive, string message);

        public event OnAssociateInfoHandler OnAssociateInfo;

        public event OnChannelOpenHandler OnChannelOpen;

        public event OnGraphicsUpdateHandler OnGraphicsUpdate;

        public event OnTerminatedHandler OnTerminated;

        public NowAccess Access { get; } = new NowAccess();

        public NowAuth Auth { get; } = new NowAuth();

        public NowCapabilities Capabilities { get; } = new NowCapabilities();

        public NowCodec Codec { get; } = new NowCodec();

        public NowDen Den { get; set; }

        public NowInput Input { get; } = new NowInput();

        public NowKeyboard Keyboard { get; } = new NowKeyboard();

        public NowSettings Settings { get; }

        public uint Status { get; private set; }

        public NowSurfaceManager SurfaceManager { get; } = new NowSurfaceManager();

        public uint SurfaceHeight => 0;

        public uint SurfaceWidth => 0;

        public void Close(uint result)
        {
        }

        /// <summary>
        /// Always fails: the stand-in can reach no host.
        /// </summary>
        public bool Connect(string hostname, bool useDen)
        {
            this.Status = NativeNow.StatusNotAvailable;
            return false;
        }

        public void Dispose()
        {
        }

        public void SendActionEvent(NowInputActionFlags flags, NowInputAction action)
        {
        }

        public void SendMouseEvent(byte flags, int x, int y)
        {
        }

        public void SendScrollEvent(byte flags, int deltaX, int deltaY)
        {
        }

        public void Start()
        {
        }
    }
}
