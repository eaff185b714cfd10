using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The outcomes of one run of a batch action, one per entry it was executed on, in order.
    /// </summary>
    public class BatchActionResults : List<BatchActionResult>
    {
    }
}
