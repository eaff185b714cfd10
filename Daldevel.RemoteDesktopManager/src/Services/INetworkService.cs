/*
 * Declares IPv4 address lookup for a named network interface or for the primary one, whose name is
 * also exposed.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface INetworkService : IService
    {
        string GetIPv4Address(string networkInterface);

        string GetPrimaryIPv4Address();

        string GetPrimaryNetworkInterface();
    }
}
