using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The events section of an entry: what runs around its session, such as the typing macro
    /// played after it connects.
    /// </summary>
    [Serializable]
    public class EventsConnection
    {
        /// <summary>
        /// The password that the after-connection typing macro types ($MACRO_PASSWORD$).
        /// </summary>
        public string AfterConnectionTypingMacroPassword { get; set; }

        public EventsConnection Clone()
        {
            return (EventsConnection)this.MemberwiseClone();
        }
    }
}
