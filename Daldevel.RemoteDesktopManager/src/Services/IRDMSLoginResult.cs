/*
 * Declares a read-only login result with three flags and plain string UserName and Password
 * values.
 */
using System.Security;
using Daldevel.Images;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMSLoginResult
    {
        bool Canceled { get; }

        bool GoOffline { get; }
        string Password { get; }

        bool RememberPassword { get; }

        string UserName { get; }
    }
}
