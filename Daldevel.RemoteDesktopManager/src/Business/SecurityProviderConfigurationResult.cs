namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings chosen for a security provider, kept in the data source settings.
    /// </summary>
    public class SecurityProviderConfigurationResult
    {
        public string Configuration { get; set; }
    }
}
