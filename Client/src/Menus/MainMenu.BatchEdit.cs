/*
 * Fills the Batch Edit submenu once, adding a button for each batch action type found by
 * TypeDiscovery, apart from the base class. Clicking a button closes the menu and runs that action
 * on the entries selected at the time of the click.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// The Batch Edit submenu: a button per batch action, running it on the selected entries.
    /// </summary>
    public partial class MainMenu
    {
        private void FillBatchEditSubmenu()
        {
            var box = (Box)this.batchEditSubmenu.Child;
            // Instances whose type is exactly BaseBatchAction are skipped, so only derived actions
            // get a button.
            foreach (var action in TypeDiscovery.CreateInstances<BaseBatchAction>().Where(a => a.GetType() != typeof(BaseBatchAction)))
            {
                var button = new Button(action.Name) { Relief = ReliefStyle.None };
                button.Clicked += (sender, args) =>
                {
                    this.batchEditSubmenu.Popdown();
                    // With no tree source, the action receives an empty array.
                    ActionManager.RunBatchAction(action, UIManager.FrmMain.TreeSource?.CurrentConnections ?? new Connection[0]);
                };
                box.PackStart(button, false, true, 0);
            }

            box.ShowAll();
        }
    }
}
