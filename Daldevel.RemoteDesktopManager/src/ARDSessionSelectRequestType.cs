namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an ARD session asks for when someone is signed in at the Mac.
    /// </summary>
    public enum ARDSessionSelectRequestType
    {
        NoRequest,

        /// <summary>
        /// A session of its own (virtual display).
        /// </summary>
        RequestWithoutUser,

        /// <summary>
        /// To share the signed-in user's screen.
        /// </summary>
        RequestWithUser,
    }
}
