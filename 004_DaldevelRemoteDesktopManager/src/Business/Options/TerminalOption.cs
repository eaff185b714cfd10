using System;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The terminal settings of the options (Option.Terminal), shared by the terminal sessions.
    /// </summary>
    [Serializable]
    public class TerminalOption
    {
    }
}
