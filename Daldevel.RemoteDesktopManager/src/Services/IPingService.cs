/*
 * Declares a read-only local IP, host-to-IP resolution, and a wake-up call for a Connection that
 * returns a bool.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPingService : IService
    {
        string LocalIP { get; }

        string ResolveHostIP(string host);

        bool WakeUp(Connection connection);
    }
}
