/*
 * Declares a result with a Cancel flag and a Rebex SshAuthenticationRequestItemCollection.
 */
using Rebex.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPromptAuthenticationRequestResult
    {
        bool Cancel { get; }

        SshAuthenticationRequestItemCollection Items { get; }
    }
}
