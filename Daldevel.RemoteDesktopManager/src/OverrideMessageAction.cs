namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an import does with an item whose name already exists.
    /// </summary>
    public enum OverrideMessageAction
    {
        Override,

        OverrideAll,

        Ignore,

        Skip,

        Cancel,
    }
}
