namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of a connection log row; the number is what the log table stores (4 is an opened
    /// session, which the last-usage query reads as such).
    /// </summary>
    public enum ConnectionLogMessage
    {
        Open = 4,

        OpenSession = Open,

        VPNOpen = 10,

        VPNOpened = VPNOpen,

        VPNClose = 11,

        VPNClosed = VPNClose,

        ToolMacroScript = 12,

        MacroExecutionTool = ToolMacroScript,
    }
}
