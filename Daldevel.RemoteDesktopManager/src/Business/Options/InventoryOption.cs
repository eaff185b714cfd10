using System;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The inventory settings of the options (Option.Inventory).
    /// </summary>
    [Serializable]
    public class InventoryOption
    {
    }
}
