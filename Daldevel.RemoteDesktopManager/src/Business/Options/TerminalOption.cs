using System;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The terminal settings of the options (Option.Terminal), shared by the terminal sessions.
    /// </summary>
    [Serializable]
    public class TerminalOption
    {
        /// <summary>
        /// What Backspace sends in the terminal sessions.
        /// </summary>
        public TerminalBackspaceKeyMode BackspaceKeyMode { get; set; } = TerminalBackspaceKeyMode.ControlQuestionMark;

        /// <summary>
        /// Whether the keypad keeps sending digits whatever mode a program asks for.
        /// </summary>
        public DefaultBoolean DisableKeypadMode { get; set; } = DefaultBoolean.False;

        /// <summary>
        /// Whether the keyboard-interactive sign-in (e.g. a password or a code that the server
        /// asks for) is answered in the terminal itself.
        /// </summary>
        public DefaultBoolean InteractiveAuthOnTerminal { get; set; } = DefaultBoolean.False;

        /// <summary>
        /// The mode the keypad starts in.
        /// </summary>
        public TerminalKeypadMode KeypadMode { get; set; } = TerminalKeypadMode.Normal;

        /// <summary>
        /// What a session does with a log file that is already there.
        /// </summary>
        public TerminalLogOverwriteMode LogOverwriteMode { get; set; } = TerminalLogOverwriteMode.Append;

        /// <summary>
        /// Whether new output scrolls the terminal back to its bottom.
        /// </summary>
        public DefaultBoolean ResetScrollOnDisplay { get; set; } = DefaultBoolean.True;
    }
}
