/*
 * Declares a read-only result with Canceled and Cleared flags and a plain string Password.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOfflinePasswordResult
    {
        bool Canceled { get; }

        bool Cleared { get; }

        string Password { get; }
    }
}
