using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The current user's overrides of entries (see ConnectionOverrideService).
    /// </summary>
    public static class ConnectionOverrideManager
    {
        public static string ConnectionUserOverridesSaverString
        {
            get { return ConnectionOverrideService.ConnectionUserOverridesSaverString; }
            set { ConnectionOverrideService.ConnectionUserOverridesSaverString = value; }
        }
    }
}
