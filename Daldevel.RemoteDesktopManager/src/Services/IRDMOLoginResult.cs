/*
 * Declares a read-only login result with two flags, an Email and a plain string Password.
 */
using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOLoginResult
    {
        bool AutomaticSignIn { get; }

        bool Canceled { get; }

        string Email { get; }

        string Password { get; }
    }
}
