/*
 * Batch action for web connections that sets each entry's user name and password control ids to
 * fixed bracketed values, saves the entry and refreshes the main view. CanExecute limits it to web
 * connections. Execute handles one connection per call, wraps the save in a begin/end batch on the
 * connection data source, and reports success in a per-connection result.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BatchActionAutomaticWeb : BaseBatchAction
    {
        public BatchActionAutomaticWeb()
        {
            SmallImage = ImageResources.BatchActionAutomaticAutofillWebSmall;
            LargeImage = ImageResources.BatchActionAutomaticAutofillWebLarge;
        }

        public override BatchActionCategory Category => BatchActionCategory.AutomaticAutofill;

        public override string Name => UIResources.mnuAutomaticAutofillWeb;

        public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
        {
            return connection.ConnectionType == ConnectionType.Web;
        }

        public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
        {
            BatchActionResult result = new BatchActionResult();
            result.ConnectionId = connection.ID;
            // The status starts as Unknown. If the save throws, the exception propagates after the
            // batch is ended, so no result is returned in that case.
            result.Status = BatchActionResultStatus.Unknown;

            Kernel.ConnectionService.DataSource.BeginBatch();
            try
            {
                connection.Web.UserNameControlId = "[UserName]";
                connection.Web.PasswordControlId = "[Password]";
                Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.Unknown, true);

                result.Status = BatchActionResultStatus.Success;
            }
            finally
            {
                Kernel.ConnectionService.DataSource.EndBatch();
            }

            ((IConnectionSource)Kernel.UIService.FrmMain).RefreshView(false);

            return result;
        }
    }
}
