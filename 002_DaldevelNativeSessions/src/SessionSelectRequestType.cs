namespace Daldevel.NativeSessions
{
    /// <summary>
    /// What an ARD session asks the Mac for when someone is signed in there; sent as its number.
    /// </summary>
    public enum SessionSelectRequestType
    {
        NoRequest = 0,

        /// <summary>
        /// A session of its own (virtual display).
        /// </summary>
        RequestWithoutUser = 1,

        /// <summary>
        /// To share the signed-in user's screen.
        /// </summary>
        RequestWithUser = 2,
    }
}
