namespace Daldevel.NativeSessions
{
    /// <summary>
    /// What an ARD session asks the Mac for when someone is signed in there; sent as its number,
    /// the native library's (ARDNativeAPI.SessionSelectRequestType).
    /// </summary>
    public enum SessionSelectRequestType
    {
        NoRequest = 0,

        /// <summary>
        /// A session of its own (virtual display).
        /// </summary>
        RequestWithoutUser = (int)ARDNativeAPI.SessionSelectRequestType.Virtual,

        /// <summary>
        /// To share the signed-in user's screen.
        /// </summary>
        RequestWithUser = (int)ARDNativeAPI.SessionSelectRequestType.Share,
    }
}
