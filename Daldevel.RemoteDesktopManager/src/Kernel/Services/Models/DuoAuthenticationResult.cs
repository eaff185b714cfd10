/*
 * Holds the answer to a second-factor prompt asked by this program: whether the user cancelled,
 * whether access was allowed, and the passcode entered. All three are fixed by the constructor and
 * are read-only afterwards.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services.Models
{
    public class DuoAuthenticationResult : IDuoAuthenticationResult
    {
        public DuoAuthenticationResult(bool canceled, bool isAllowed, string passcode)
        {
            this.Canceled = canceled;
            this.IsAllowed = isAllowed;
            this.Passcode = passcode;
        }

        public bool Canceled { get; }

        public bool IsAllowed { get; }

        /// <summary>
        /// Null: Duo is asked by this program, not by a server.
        /// </summary>
        public RDMSLoginInfo LoginInfo => null;

        public string Passcode { get; }
    }
}
