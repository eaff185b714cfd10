using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The administrator's policy in force; without one, nothing is limited.
    /// </summary>
    public static class PolicyManager
    {
        public static Policy Policy { get; set; } = new Policy();
    }
}
