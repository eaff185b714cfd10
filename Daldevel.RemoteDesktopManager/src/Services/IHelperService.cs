namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Host and port helpers of the entry type descriptors (see Business.BusinessHelper).
    /// </summary>
    public interface IHelperService : IService
    {
        string BuildHost(string host, int port);

        int ExtractPort(string host, int defaultPort);

        string TrimPort(string host);
    }
}
