namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The group a batch action is listed under.
    /// </summary>
    public enum BatchActionCategory
    {
        Undefined,

        AutomaticAutofill,
    }
}
