/*
 * OnShowPlayLists rebuilds the Play List submenu from IPlayListService each time it opens. Every
 * button goes through AddPlayListButton, which closes the popover before running the button's
 * action. The last button saves the selection taken at opening time through SaveAsPlayList. That
 * method asks for a name and overwrites an existing list only after the user confirms.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// The Play List submenu, filled each time it opens: a button per play list, opening its
    /// entries of the vault, then one saving the selected entries as a play list.
    /// </summary>
    public partial class MainMenu
    {
        private static IPlayListService PlayLists => ServiceLocator.Get<IPlayListService>();

        private void OnShowPlayLists(object sender, EventArgs args)
        {
            var box = (Box)this.playListSubmenu.Child;
            // The old buttons are destroyed first, so repeated openings don't stack duplicates.
            foreach (var child in box.Children)
            {
                child.Destroy();
            }

            foreach (var playList in PlayLists.GetPlayLists())
            {
                // Opens every vault connection whose ID is in the play list, in the vault's order.
                // IDs that no longer match a connection are skipped.
                this.AddPlayListButton(box, playList.Name, () => ConnectionService.Connections.Where(c => playList.ConnectionIDs.Contains(c.ID)).ToList().ForEach(c => ActionManager.OpenConnection(c, OpenConnectionMode.Default)));
            }

            // The selection is taken when the submenu opens, and the save button uses that
            // snapshot.
            var selection = UIManager.FrmMain.TreeSource?.CurrentConnections ?? new Connection[0];
            // The save button is disabled when nothing is selected.
            this.AddPlayListButton(box, UIResources.lblSaveSelectionAsPlayList, () => SaveAsPlayList(selection)).Sensitive = selection.Length > 0;
            box.ShowAll();
        }

        private Gtk.Button AddPlayListButton(Box box, string label, System.Action action)
        {
            var button = new Gtk.Button(label) { Relief = ReliefStyle.None };
            button.Clicked += (sender, args) =>
            {
                // The popover closes before the action runs, so any dialog the action opens does
                // not appear over the menu.
                this.playListSubmenu.Popdown();
                action();
            };
            box.PackStart(button, false, true, 0);
            return button;
        }

        /// <summary>
        /// Asks the play list's name; a list of that name is replaced only once the user agrees.
        /// </summary>
        private static void SaveAsPlayList(Connection[] connections)
        {
            var dialog = new EnterNewNameDialog(string.Empty) { Title = UIResources.lblSaveSelectionAsPlayList };
            try
            {
                // Only a Yes response with a name that isn't blank goes on to save.
                if ((ResponseType)dialog.Run() != ResponseType.Yes || string.IsNullOrWhiteSpace(dialog.Name))
                {
                    return;
                }

                var playList = new ConnectionPlayList { Name = dialog.Name.Trim(), ConnectionIDs = connections.Select(c => c.ID).ToList() };

                // The second SavePlayList call, made with its default argument, happens only when
                // the first call returns false and the user confirms.
                if (!PlayLists.SavePlayList(playList, false) && UIService.ShowConfirmationMessage(string.Format(MsgResources.PlayListXExistsReplaceIt, playList.Name), false, MessageBoxIcon.Question))
                {
                    PlayLists.SavePlayList(playList);
                }
            }
            finally
            {
                // The dialog is destroyed on every path, including the early return.
                dialog.Destroy();
            }
        }
    }
}
