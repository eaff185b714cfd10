namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What copying an entry takes along (IOptionService.CopyOptionParameters); no code reads a
    /// part of it yet.
    /// </summary>
    public class ConnectionCopyParameters
    {
    }
}
