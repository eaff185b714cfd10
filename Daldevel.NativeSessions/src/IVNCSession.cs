/*
 * Contract for a VNC session, with set-only callbacks for resize, region updates, clipboard and
 * certificate checks, and methods for connect, cancel, input and the update loop. Width and Height
 * are read-only to callers.
 */
using Daldevel.RemoteDesktopManager.Backend;

namespace Daldevel.NativeSessions
{
    public interface IVNCSession : ISession
    {
        VNCConfiguration Configuration { get; set; }
        
        DesktopSizeChanged DesktopSizeChanged { set; }
        
        int Height { get; }
        
        IMemoryBuffer MemoryBuffer { get; }
        
        RegionUpdated RegionUpdated { set; }
        
        ServerClipboardChanged ServerClipboardChanged { set; }
        
        VerifyCertificate VerifyCertificate { set; }
        
        int Width { get; }
        
        /// <summary>
        /// Aborts a connection attempt that is still initializing.
        /// </summary>
        void Cancel();
        
        int Connect();

        void Disconnect();

        void StartUpdateProcess();

        void SendClipboard(string text);

        void SendKeyboardInput(uint keycode, bool down);

        void SendMouseInput(int flags, int x, int y);
    }
}
