namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The pointer takes the shape defined under the id.
    /// </summary>
    public delegate void OnSetCursor(uint id);
}
