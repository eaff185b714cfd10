// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// The chat with the host.
    /// </summary>
    public class NowChatChannel : NowChannel
    {
        public delegate void OnNameChangeHandler(NowChatChannel channel, string friendlyName);

        public delegate string OnSyncHandler(NowChatChannel channel);

        public delegate void OnTextHandler(NowChatChannel channel, string message, uint timestamp);

        public event OnNameChangeHandler OnNameChange;

        public event OnSyncHandler OnSync;

        public event OnTextHandler OnText;

        public void SendText(string message)
        {
        }
    }
}
