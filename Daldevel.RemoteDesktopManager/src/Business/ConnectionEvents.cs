using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The events section of an entry: what happens around its session, such as the message
    /// that must be confirmed before it connects and the typing macro played after it connects.
    /// </summary>
    [Serializable]
    public class ConnectionEvents
    {
        /// <summary>
        /// The code the user must type in the before-connection prompt to go on; empty when the
        /// prompt only asks for a confirmation.
        /// </summary>
        public string BeforeConnectionPassCode { get; set; } = string.Empty;

        /// <summary>
        /// The message shown before the session connects; no prompt when it is empty.
        /// </summary>
        public string BeforeConnectionPromptMessage { get; set; } = string.Empty;

        /// <summary>
        /// The password that the after-connection typing macro types ($MACRO_PASSWORD$).
        /// </summary>
        public string AfterConnectionTypingMacroPassword { get; set; }

        public ConnectionEvents Clone()
        {
            return (ConnectionEvents)this.MemberwiseClone();
        }
    }
}
