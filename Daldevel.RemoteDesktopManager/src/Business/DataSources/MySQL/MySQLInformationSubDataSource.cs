/*
 * Supplies the database and server values for the information sub data source. When the parent is
 * a MySQLConnectionDataSource, they come from that parent's Database and Host; for any other
 * parent, the base values are used. The labels use the schema and host resource strings.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    public class MySQLInformationSubDataSource : InformationSubDataSource
    {
        protected override String Database
        {
            get { return Parent is MySQLConnectionDataSource ? ((MySQLConnectionDataSource)Parent).Database : base.Database; }
        }

        protected override String DatabaseLabel
        {
            get { return Properties.UIResources.lblSchema; }
        }

        protected override String Server
        {
            get { return Parent is MySQLConnectionDataSource ? ((MySQLConnectionDataSource)Parent).Host : base.Server; }
        }

        protected override String ServerLabel
        {
            get { return Properties.UIResources.lblHost; }
        }

        public MySQLInformationSubDataSource()
            : base()
        { }
    }
}
