/*
 * Shows the user's private entries by building a connection tree in encryption mode and filling it
 * from PrivateConnectionManager.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Navigation
{
    /// <summary>
    /// The personal vault navigation: the tree of the user's private entries.
    /// </summary>
    public class NavigationPersonalConnectionTreeView : Box
    {
        public NavigationPersonalConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationPersonalConnectionTreeView"))
        {
        }

        private NavigationPersonalConnectionTreeView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The tree is built by the shared connection tree helper from this view's builder.
            this.ConnectionTree = NavigationConnectionTreeView.CreateConnectionTree(builder, ViewMode.Encryption);
        }

        public ConnectionTreeView ConnectionTree { get; }

        public void LoadPersonalConnections()
        {
            // Reloads the whole tree from the current private connection list on every call.
            this.ConnectionTree.LoadConnectionList(PrivateConnectionManager.Connections);
        }
    }
}
