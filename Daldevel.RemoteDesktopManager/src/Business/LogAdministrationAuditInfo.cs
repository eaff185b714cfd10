namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An administration action (on users, roles, settings...), not tied to an entry. Name, when
    /// given, is what the action was done to.
    /// </summary>
    public class LogAdministrationAuditInfo : LogInfo
    {
        public ConnectionLogMessage LogMessage { get; set; }

        public string Name { get; set; }
    }
}
