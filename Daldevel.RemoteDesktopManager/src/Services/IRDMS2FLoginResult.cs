/*
 * Declares a read-only result with three flags and a ValidationCode string.
 */
using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMS2FLoginResult
    {
        bool Canceled { get; }

        bool GoOffline { get; }

        bool IsTwoFactor { get; }

        string ValidationCode { get; }
    }
}
