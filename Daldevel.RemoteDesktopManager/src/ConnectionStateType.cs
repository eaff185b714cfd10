namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The state that the data source keeps for an entry: checked out by a user, or locked while
    /// somebody edits it.
    /// </summary>
    public enum ConnectionStateType
    {
        CheckOut,
        Edit
    }
}
