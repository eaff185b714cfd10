/*
 * Adds two login prompts to GtkUIService. Each creates its dedicated window, runs it modally, and
 * destroys it in a finally block, so the window goes away even if reading its values throws. The
 * comment prompt returns text or null. The Duo prompt writes the four Duo settings into the data
 * source only when the window ends with Accept.
 */
using Client.Views.Login;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Gtk;

namespace Client.Business
{
    public partial class GtkUIService
    {
        /// <summary>
        /// The open-connection comment window; null when cancelled.
        /// </summary>
        public string ShowOpenConnectionComment(string name, bool isRequired)
        {
            var window = new ConnectionLogOpenConnectionCommentWindow(name, isRequired);
            try
            {
                // The result is the window's Comment only on Ok. Any other response returns null,
                // so callers cannot tell a cancel from closing the window.
                return (ResponseType)window.Run() == ResponseType.Ok ? window.Comment : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The Duo factor window, which checks its settings with Duo before it validates.
        /// </summary>
        public bool ShowDuoFactor(BaseConnectionDataSource dataSource)
        {
            var window = new DuoFactorWindow(false, dataSource, TwoFactorUsageMode.DataSource, new DuoAuthenticationService());
            try
            {
                // Only Accept counts as success. Cancel or closing the window returns false and
                // leaves every Duo field on the data source as it was.
                if ((ResponseType)window.Run() != ResponseType.Accept)
                {
                    return false;
                }

                // The four settings are copied together after the window accepts, so the data
                // source never holds a mix of old and new Duo values.
                dataSource.DuoIntegrationKey = window.integrationKey;
                dataSource.DuoSecretKey = window.secretKey;
                dataSource.DuoApiHostname = window.apiHostname;
                dataSource.DuoUsername = window.duoUsername;
                return true;
            }
            finally
            {
                window.Destroy();
            }
        }
    }
}
