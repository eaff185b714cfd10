namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The command that the log-off macro of an RDP session types.
    /// </summary>
    public enum RDPLogOffMacroType
    {
        /// <summary>
        /// "logoff".
        /// </summary>
        Command,

        /// <summary>
        /// "shutdown /l".
        /// </summary>
        Logoff,

        /// <summary>
        /// "shutdown /l /f".
        /// </summary>
        LogoffForce,
    }
}
