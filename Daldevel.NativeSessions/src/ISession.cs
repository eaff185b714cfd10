/*
 * Minimal contracts shared by sessions: a running flag, plus a native pixel buffer exposed by
 * handle, byte size and a lock object.
 */
namespace Daldevel.NativeSessions
{
    public interface ISession
    {
        bool IsRunning { get; }
    }

    public interface IMemoryBuffer
    {
        int Size { get; }
        
        System.IntPtr Handle { get; }
        
        object Lock { get; }
        
        void Dispose();
    }
}
