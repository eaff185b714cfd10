// Stand-in for Rebex.Net's proxy settings (Rebex is not to be used here); FluentFTP's proxies do
// the work.
namespace Rebex.Net
{
    public class Proxy
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public ProxyType ProxyType { get; set; }

        public string UserName { get; set; }
    }
}
