namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a batch action was set up with (BaseBatchAction.Setup) before it runs on each entry;
    /// the base parameter carries nothing, for actions that need no setup.
    /// </summary>
    public class BatchActionParameter
    {
    }
}
