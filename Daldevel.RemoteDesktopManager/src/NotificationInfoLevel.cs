namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How urgent a notification is: expiring soon is Medium, already expired is High.
    /// </summary>
    public enum NotificationInfoLevel
    {
        Medium,
        High
    }
}
