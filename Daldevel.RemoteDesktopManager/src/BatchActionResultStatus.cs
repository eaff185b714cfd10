namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a batch action went on one entry: Unknown until the action has done its work.
    /// </summary>
    public enum BatchActionResultStatus
    {
        Unknown,

        Success,
    }
}
