namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The remote computer's clipboard now holds the text.
    /// </summary>
    public delegate void ServerClipboardChanged(string text);
}
