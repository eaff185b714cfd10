namespace Daldevel.NativeSessions
{
    /// <summary>
    /// A rectangle of the session's frame buffer was redrawn and must be shown again.
    /// </summary>
    public delegate void RegionUpdated(int x, int y, int width, int height);
}
