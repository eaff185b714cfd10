using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceManager
    {
        public static IConnectionDataSource DataSource => DataSourceService.DataSource;
    }
}
