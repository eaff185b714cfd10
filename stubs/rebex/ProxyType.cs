// Stand-in for Rebex.Net's proxy kinds (Rebex is not to be used here): those FluentFTP offers.
namespace Rebex.Net
{
    public enum ProxyType
    {
        None,

        Socks4,

        Socks4a,

        Socks5,

        HttpConnect,
    }
}
