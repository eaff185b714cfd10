/*
 * Adds two file dialogs to GtkUIService. Each builds a GTK dialog parented to UIManager's current
 * modal window, runs it modally and destroys it before returning. ShowAttachment writes into the
 * AttachmentItem only when the user confirms. ShowOpenPanel turns bare extensions into glob
 * patterns and returns every chosen path, or null when cancelled.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Business
{
    public partial class GtkUIService
    {
        public DialogResult ShowAttachment(AttachmentItem attachmentItem, bool isNew, string fileName)
        {
            using (var dialog = new Dialog(UIResources.lblAttachment, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, UIResources.lblCancel, ResponseType.Cancel, "_OK", ResponseType.Ok))
            {
                var grid = new Grid { RowSpacing = 6, ColumnSpacing = 6, BorderWidth = 6 };
                var description = new Gtk.Entry { Text = attachmentItem.Description ?? string.Empty, ActivatesDefault = true, Hexpand = true };
                grid.Attach(new Gtk.Label(UIResources.lblFilename) { Xalign = 0 }, 0, 0, 1, 1);
                grid.Attach(new Gtk.Label(Path.GetFileName(fileName)) { Xalign = 0 }, 1, 0, 1, 1);
                grid.Attach(new Gtk.Label(UIResources.lblDescription) { Xalign = 0 }, 0, 1, 1, 1);
                grid.Attach(description, 1, 1, 1, 1);
                dialog.ContentArea.PackStart(grid, true, true, 0);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();
                // Closing the window or pressing Cancel makes this false, so the item keeps its
                // earlier file name and description.
                var ok = (ResponseType)dialog.Run() == ResponseType.Ok;
                if (ok)
                {
                    attachmentItem.Filename = fileName;
                    attachmentItem.Description = description.Text;
                }

                // Destroy is called explicitly because Dispose alone does not remove a GTK widget
                // from the toolkit.
                dialog.Destroy();
                return ok ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        public string[] ShowOpenPanel(string[] filter, bool multiSelect, bool chooseFolder)
        {
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), chooseFolder ? FileChooserAction.SelectFolder : FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept) { SelectMultiple = multiSelect };
            try
            {
                var fileFilter = new FileFilter();
                // Each extension becomes one pattern on a single filter, so any of them matches: {
                // "rdm", "*" } gives "*.rdm" and "*". An empty array gives a filter with no
                // patterns.
                Array.ForEach(filter, extension => fileFilter.AddPattern(extension == "*" ? "*" : "*." + extension));
                dialog.Filter = fileFilter;
                // Filenames holds every selected path, so the array can have several items only
                // when multiSelect was true. Any response other than Accept, including closing the
                // window, returns null.
                return (ResponseType)dialog.Run() == ResponseType.Accept ? dialog.Filenames : null;
            }
            finally
            {
                dialog.Destroy();
            }
        }
    }
}
