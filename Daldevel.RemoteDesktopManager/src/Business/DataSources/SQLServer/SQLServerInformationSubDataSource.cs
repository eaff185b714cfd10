#if !DALDEVEL_ROAMING

using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer
{
    public class SQLServerInformationSubDataSource : InformationSubDataSource
    {
        protected override String Database
        {
            get { return Parent is SQLServerConnectionDataSource ? ((SQLServerConnectionDataSource)Parent).ResolvedDatabase : base.Database; }
        }

        protected override String Server
        {
            get { return Parent is SQLServerConnectionDataSource ? ((SQLServerConnectionDataSource)Parent).ResolvedServer : base.Server; }
        }

        public SQLServerInformationSubDataSource()
            : base()
        { }
    }
}

#endif
