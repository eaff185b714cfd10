/*
 * Declares a read-only result that pairs two bool flags with an RDMSLoginInfo and a Passcode
 * string.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDuoAuthenticationResult
    {
        bool Canceled { get; }

        bool IsAllowed { get; }

        RDMSLoginInfo LoginInfo { get; }

        string Passcode { get; }
    }
}
