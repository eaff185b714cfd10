namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The plan of a vault of the online service.
    /// </summary>
    public enum RDMOSubscriptionType
    {
        Unknown,

        None,

        Basic,

        Pro,

        Enterprise,
    }
}
