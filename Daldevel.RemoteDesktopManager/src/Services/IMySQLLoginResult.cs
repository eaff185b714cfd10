/*
 * Declares a read-only login result that holds the password as a SecureString.
 */
using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IMySQLLoginResult
    {
        bool Cancel { get; }

        SecureString Password { get; }

        string UserName { get; }
    }
}
