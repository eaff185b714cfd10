/*
 * Overrides both support flags of the SQL Server state sub-data-source to true, including support
 * for marking closed runnings.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	
	public class SQLServerStateSubDataSource : DatabaseStateSubDataSource
	{
		public override bool IsSupported => true;
		
		public override bool IsSupportedMarkAsClosedRunnings => true;
	}
	
}
