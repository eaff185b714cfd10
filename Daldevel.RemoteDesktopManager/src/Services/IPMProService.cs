/*
 * Declares three string lookups: an account name and a password from a CredentialsConnection, and
 * a resolved value from a stored token.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPMProService : IService
    {
        string GetAccountName(CredentialsConnection connection);

        string GetPassword(CredentialsConnection connection);

        string ResolveLocalToken(string storedToken);
    }
}
