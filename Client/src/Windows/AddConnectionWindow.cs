using Client.Helpers;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// The add window: the type picker over the types of the given kinds of item (sessions,
    /// folders, data entries, credentials), answering Accept once a type is picked.
    /// SelectedConnection is a new entry of that type, at the root and without a name.
    /// </summary>
    public class AddConnectionWindow : TypeDescriptorSelectionWindow
    {
        public AddConnectionWindow(ItemTypeEnum[] itemTypes, bool showSearch)
            : base(itemTypes, null, ResponseType.Accept, BuilderHelper.CreateBuilder("Windows.Select.TypeDescriptorSelectionWindow"))
        {
            this.SearchVisible = showSearch;
        }

        public Connection SelectedConnection => this.SelectedDescriptor == null ? null : ConnectionEditorManager.CreateConnection(this.SelectedDescriptor, string.Empty);
    }
}
