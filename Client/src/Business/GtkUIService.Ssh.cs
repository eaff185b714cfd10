/*
 * Shows an SSH server's keyboard-interactive questions in one GTK dialog and returns the answers.
 * A grid places optional wrapped instructions in row 0, then one label and entry per question,
 * matched by position to the items collection. On OK each entry's text is written back into the
 * matching item's Response. The result pairs a cancel flag with that same collection, so the
 * caller reads the answers from the items it passed in. When the name is null or empty the dialog
 * is titled "SSH".
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using Rebex.Net;

namespace Client.Business
{
    /// <summary>
    /// The SSH sign-in questions.
    /// </summary>
    public partial class GtkUIService
    {
        /// <summary>
        /// A dialog titled with the name: the instructions, then each question with a field for
        /// its answer (hidden for a secret one); OK sets the answers on the items.
        /// </summary>
        public IPromptAuthenticationRequestResult ShowPromptAuthenticationRequest(string name, string instructions, SshAuthenticationRequestItemCollection items)
        {
            using (var dialog = new Dialog(string.IsNullOrEmpty(name) ? "SSH" : name, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, UIResources.lblCancel, ResponseType.Cancel, "_OK", ResponseType.Ok))
            {
                var grid = new Grid { RowSpacing = 6, ColumnSpacing = 6, BorderWidth = 6 };
                if (!string.IsNullOrEmpty(instructions))
                {
                    // The instructions span both columns of row 0. Without instructions row 0
                    // stays empty and the first question still starts on row 1.
                    grid.Attach(new Gtk.Label(instructions) { Xalign = 0, Wrap = true }, 0, 0, 2, 1);
                }

                // ToList runs the lazy Select at once. That attaches every row before ShowAll and
                // gives an index-aligned entry list; without it no widgets would be added. For two
                // items the rows are 1 and 2.
                var entries = items.Select((item, i) =>
                {
                    // A secret question hides its typed characters, and ActivatesDefault lets
                    // Enter submit the dialog with OK.
                    var entry = new Gtk.Entry { Visibility = !item.IsSecret, ActivatesDefault = true, Hexpand = true };
                    grid.Attach(new Gtk.Label(item.Prompt) { Xalign = 0 }, 0, i + 1, 1, 1);
                    grid.Attach(entry, 1, i + 1, 1, 1);
                    return entry;
                }).ToList();
                dialog.ContentArea.PackStart(grid, true, true, 0);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();

                var cancel = (ResponseType)dialog.Run() != ResponseType.Ok;
                // On cancel the loop does not run, so every item's Response stays as it was;
                // otherwise item i gets entry i's text, empty if left blank.
                for (var i = 0; i < entries.Count && !cancel; i++)
                {
                    items[i].Response = entries[i].Text;
                }

                dialog.Destroy();
                // The same collection is returned whether or not the user cancelled, so a
                // cancelled result still carries whatever Responses the items already had.
                return new PromptAuthenticationRequestResult(cancel, items);
            }
        }
    }
}
