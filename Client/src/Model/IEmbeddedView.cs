using Daldevel.RemoteDesktopManager.Forms;
using Gtk;

namespace Client.Model
{
    /// <summary>
    /// An opened entry shown in a tab of the main window.
    /// </summary>
    public interface IEmbeddedView : IBaseEmbeddedView
    {
        void ExecuteSpecialCommand(string name);

        /// <summary>
        /// The entry's own commands (such as sending a key combination), as menu items named
        /// after the command.
        /// </summary>
        MenuItem[] GetSpecialCommands();
    }
}
