using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The security provider of the current data source, chosen by name in its settings; the
    /// default one until a data source names another.
    /// </summary>
    public static class SecurityProviderManager
    {
        private static ISecurityProvider provider = new DefaultSecurityProvider();

        public static ISecurityProvider Provider
        {
            get { return provider; }
            set { provider = value ?? new DefaultSecurityProvider(); }
        }

        /// <summary>
        /// The provider of that name; the default one for an empty or unknown name.
        /// </summary>
        public static ISecurityProvider GetProvider(string name)
        {
            if (name == NoSecurityProvider.ProviderName)
            {
                return new NoSecurityProvider();
            }

            return new DefaultSecurityProvider();
        }

        /// <summary>
        /// Makes the provider named by the settings the current one.
        /// </summary>
        public static void LoadProvider(DataSourceSettings dataSourceSettings)
        {
            Provider = GetProvider(dataSourceSettings?.SecurityProviderName);
        }
    }
}
