using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Migrate
{
    /// <summary>
    /// Data version 2: a secure note whose text is RTF is marked as an RTF note.
    /// </summary>
    public class MigrateRtfSecureNoteAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            if (connection.ConnectionType != ConnectionType.DataEntry || !dataEntry.HasType(DataEntryConnectionType.SecureNote)
                || dataEntry.SecureNoteType != SecureNoteType.Default || dataEntry.SecureNoteRtf?.TrimStart().StartsWith("{\\rtf") != true)
            {
                return false;
            }

            dataEntry.SecureNoteType = SecureNoteType.RTF;
            return true;
        }
    }
}
