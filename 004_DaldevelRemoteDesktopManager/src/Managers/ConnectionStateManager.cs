namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The states (in use, locked, ...) that the data source keeps for its entries.
    /// </summary>
    public static class ConnectionStateManager
    {
        public static void RefreshConnectionStates()
        {
        }
    }
}
