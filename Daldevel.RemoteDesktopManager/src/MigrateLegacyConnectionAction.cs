using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Data version 1: an entry whose description was kept only as formatted text, before the
    /// description had a mode, shows that text (DescriptionMode Rtf).
    /// </summary>
    public class MigrateLegacyConnectionAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            if (connection.DescriptionMode != DescriptionMode.Default || string.IsNullOrEmpty(connection.DescriptionRtf) || !string.IsNullOrEmpty(connection.Description))
            {
                return false;
            }

            connection.DescriptionMode = DescriptionMode.Rtf;
            return true;
        }
    }
}
