/*
 * Overrides both support flags to true, so the SQLite attachment sub-data-source reports support
 * for private attachments.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	
	public class SQLiteAttachmentSubDataSource : DatabaseAttachmentSubDataSource
	{
		public override bool IsPrivateAttachmentSupported => true;
		
		public override bool IsSupported => true;
	}
	
}
