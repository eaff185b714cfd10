#if !DALDEVEL_ROAMING

using Daldevel.RemoteDesktopManager.Business.DataSources.MSSQL;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer
{
    public class SQLServerHandbookSubDataSource : DatabaseHandbookSubDataSource
    {
        public SQLServerHandbookSubDataSource() : base()
        { }
    }
}

#endif
