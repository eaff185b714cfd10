using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public partial class UIService
    {
        /// <summary>
        /// Tells the user how a batch action went: on how many entries it succeeded, and on how
        /// many it did not.
        /// </summary>
        public static void ShowBatchActionResults(BatchActionResults batchActionResults)
        {
            if (batchActionResults == null)
            {
                return;
            }

            var succeeded = batchActionResults.Count(r => r != null && r.Status == BatchActionResultStatus.Success);
            ShowMessage(string.Format(MsgResources.BatchActionResultsXSucceededYFailed, succeeded, batchActionResults.Count - succeeded));
        }
    }
}
