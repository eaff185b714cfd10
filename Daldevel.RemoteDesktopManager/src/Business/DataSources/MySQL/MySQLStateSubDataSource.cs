/*
 * Turns on both IsSupported and IsSupportedMarkAsClosedRunnings; everything else is inherited from
 * DatabaseStateSubDataSource.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    public class MySQLStateSubDataSource : DatabaseStateSubDataSource
    {
        public override bool IsSupported
        {
            get { return true; }
        }

        public override bool IsSupportedMarkAsClosedRunnings
        {
            get { return true; }
        }

        public MySQLStateSubDataSource()
            : base()
        { }
    }
}
