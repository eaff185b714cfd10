using System.Linq;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Helpers
{
    /// <summary>
    /// Loads the GtkBuilder layouts that the client embeds and translates their texts.
    /// </summary>
    public static class BuilderHelper
    {
        /// <summary>
        /// The layout named like "Windows.MainWindow", from the embedded file
        /// Windows/MainWindow.glade. A list store of a layout may hold objects of the program (an
        /// enumeration value, an item) in a column of type "GtkSharpValue", the type that
        /// GtkSharp gives managed values; it is made known before the layout is read.
        /// </summary>
        public static Builder CreateBuilder(string name)
        {
            GLib.GType managedValue = (GLib.GType)typeof(object);
            return new Builder(typeof(BuilderHelper).Assembly, name + ".glade", null);
        }

        /// <summary>
        /// Makes every input under the widget read-only.
        /// </summary>
        public static void SetReadOnly(Widget widget)
        {
            switch (widget)
            {
                case Entry entry:
                    entry.IsEditable = false;
                    break;
                case TextView textView:
                    textView.Editable = false;
                    break;
                case Button _:
                case ComboBox _:
                    widget.Sensitive = false;
                    break;
                case Container container:
                    foreach (var child in container.Children)
                    {
                        SetReadOnly(child);
                    }

                    break;
            }
        }

        /// <summary>
        /// Replaces each text under the widget that names a string resource (a label, a button,
        /// a title or a tooltip holding "lblName", say) by that resource's text.
        /// </summary>
        public static void Translate(this Widget widget)
        {
            if (widget == null)
            {
                return;
            }

            widget.TooltipText = Lookup(widget.TooltipText);
            switch (widget)
            {
                case Window window:
                    window.Title = Lookup(window.Title);
                    break;
                case Label label:
                    label.Text = LookupLabel(label);
                    break;
                case Button button when !string.IsNullOrEmpty(button.Label):
                    button.Label = Lookup(button.Label);
                    break;
            }

            if (widget is Container container)
            {
                foreach (var child in GetTranslatableChildren(container))
                {
                    Translate(child);
                }
            }

            // The tabs of a notebook are not among its children.
            if (widget is Notebook notebook)
            {
                for (var i = 0; i < notebook.NPages; i++)
                {
                    Translate(notebook.GetTabLabel(notebook.GetNthPage(i)));
                }
            }
        }

        /// <summary>
        /// The container's children other than tree views, read from GTK without making managed
        /// objects for the tree views: a tree view holds no text to translate, and a window may
        /// still wrap its tree view in a class of its own (ConnectionTreeView), which must be the
        /// only managed object of that widget.
        /// </summary>
        private static Widget[] GetTranslatableChildren(Container container)
        {
            var children = new System.Collections.Generic.List<Widget>();
            var list = gtk_container_get_children(container.Handle);
            var treeViewType = gtk_tree_view_get_type();
            for (var node = list; node != System.IntPtr.Zero; node = System.Runtime.InteropServices.Marshal.ReadIntPtr(node, System.IntPtr.Size))
            {
                var child = System.Runtime.InteropServices.Marshal.ReadIntPtr(node);
                if (!g_type_check_instance_is_a(child, treeViewType) && GLib.Object.GetObject(child) is Widget widget)
                {
                    children.Add(widget);
                }
            }

            g_list_free(list);
            return children.ToArray();
        }

        [System.Runtime.InteropServices.DllImport("libgtk-3.so.0")]
        private static extern System.IntPtr gtk_container_get_children(System.IntPtr container);

        [System.Runtime.InteropServices.DllImport("libgtk-3.so.0")]
        private static extern System.IntPtr gtk_tree_view_get_type();

        [System.Runtime.InteropServices.DllImport("libgobject-2.0.so.0")]
        private static extern bool g_type_check_instance_is_a(System.IntPtr instance, System.IntPtr type);

        [System.Runtime.InteropServices.DllImport("libglib-2.0.so.0")]
        private static extern void g_list_free(System.IntPtr list);

        /// <summary>
        /// A label made in code may show a placeholder in brackets ("[Backup]") and carry its
        /// resource's name as its widget name ("gbBackup").
        /// </summary>
        private static string LookupLabel(Label label)
        {
            var text = label.Text;
            var translated = Lookup(text);
            if (translated == text && text != null && text.StartsWith("[", System.StringComparison.Ordinal) && text.EndsWith("]", System.StringComparison.Ordinal) && !string.IsNullOrEmpty(label.Name))
            {
                return UIResources.ResourceManager.GetString(label.Name, UIResources.Culture) ?? text;
            }

            return translated;
        }

        private static string Lookup(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return UIResources.ResourceManager.GetString(text, UIResources.Culture) ?? text;
        }
    }
}
