#if !DALDEVEL_ROAMING

using Daldevel.RemoteDesktopManager.Business.DataSources.MSSQL;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer
{
    public class SQLServerTodoSubDataSource : DatabaseTodoSubDataSource
    {
        public SQLServerTodoSubDataSource() : base()
        { }
    }
}

#endif
