using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// What opening an entry in a tab of the main window gave: the entry and the view that shows
    /// it.
    /// </summary>
    public class EmbeddedConnectionResult : ConnectionResult
    {
        public EmbeddedConnectionResult(Connection connection, IBaseEmbeddedView embeddedView) : base(connection)
        {
            this.EmbeddedView = embeddedView;
        }

        public IBaseEmbeddedView EmbeddedView { get; }
    }
}
