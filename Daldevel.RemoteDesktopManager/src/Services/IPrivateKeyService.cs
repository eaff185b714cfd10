/*
 * Declares two operations on a Connection: applying a private key to it and resolving a
 * DataPrivateKey for it.
 */
using Daldevel.RemoteDesktopManager.Business;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPrivateKeyService : IService
    {
        void ApplyPrivateKey(Connection connection);

        DataPrivateKey ResolvePrivateKey(Connection connection);
    }
}
