namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the Backspace key of a terminal sends: DEL (Control-?) or BS (Control-H).
    /// </summary>
    public enum TerminalBackspaceKeyMode
    {
        ControlQuestionMark,

        ControlH
    }
}
