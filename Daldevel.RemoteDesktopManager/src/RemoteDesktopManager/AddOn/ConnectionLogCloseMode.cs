namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// What the connection log records as the end of a session: the connection closing, the
    /// user logging off, or the end of the file-based session.
    /// </summary>
    public enum ConnectionLogCloseMode
    {
        ConnectionClosed,
        LogOff,
        File
    }
}
