// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using System;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// Files sent to the host; the stand-in sends none.
    /// </summary>
    public class NowFileTransferChannel : NowChannel
    {
        public delegate void FileTransferHandler(NowFileTransferChannel sender, NowFileTransferSession session);

        public event FileTransferHandler OnAbort;

        public event FileTransferHandler OnCancel;

        public event FileTransferHandler OnFinish;

        public event FileTransferHandler OnResume;

        public event FileTransferHandler OnRetry;

        public event FileTransferHandler OnSuspend;

        public event FileTransferHandler OnUpdate;

        public void Cancel(NowFileTransferSession session)
        {
        }

        public NowFileTransferSession GetSessionByID(ushort id)
        {
            return null;
        }

        public void Resume(NowFileTransferSession session)
        {
        }

        public IntPtr SendFile(string fileName)
        {
            return IntPtr.Zero;
        }

        public void Suspend(NowFileTransferSession session)
        {
        }

        public bool TryRetry(string fileName, ushort id, out NowFileTransferSession session)
        {
            session = null;
            return false;
        }
    }
}
