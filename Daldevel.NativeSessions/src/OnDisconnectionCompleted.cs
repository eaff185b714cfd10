namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The session's native instance has been disconnected and released.
    /// </summary>
    public delegate void OnDisconnectionCompleted();
}
