namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The pointer takes the local default shape again.
    /// </summary>
    public delegate void OnDefaultCursor();
}
