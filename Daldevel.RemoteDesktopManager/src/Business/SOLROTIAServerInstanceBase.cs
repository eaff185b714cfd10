namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Base of the server instances that a SOLROTIA data source connects to
    /// (SOLROTIAServerInstance).
    /// </summary>
    public class SOLROTIAServerInstanceBase
    {
    }
}
