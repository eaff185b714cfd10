/*
 * Keeps the expanded state of a connection tree across a reload of its model. SaveState walks
 * every row and records a key for each expanded row that has children. LoadState, called after the
 * model is refilled, walks the new rows and expands those whose key was recorded. Keys come from
 * each row's tag, so they still match after the rows are rebuilt.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// Remembers which rows of a connection tree are expanded, by folder path or entry, and
    /// expands them again after the tree is reloaded.
    /// </summary>
    public class ConnectionTreeStateHelper
    {
        private readonly TreeView tree;

        /// <summary>
        /// This stays null until the first SaveState, which is how LoadState tells that there is
        /// nothing to restore.
        /// </summary>
        private HashSet<string> expandedKeys;

        public ConnectionTreeStateHelper(TreeView tree)
        {
            this.tree = tree;
        }

        /// <summary>
        /// Expands the remembered rows; false when no state was saved.
        /// </summary>
        public bool LoadState()
        {
            if (this.expandedKeys == null || this.tree.Model == null)
            {
                return false;
            }

            // Returning false from the callback keeps Foreach walking every row, and ExpandToPath
            // also opens the row's ancestors.
            this.tree.Model.Foreach((model, path, iter) =>
            {
                if (this.expandedKeys.Contains(GetKey(model, iter)))
                {
                    this.tree.ExpandToPath(path);
                }

                return false;
            });

            return true;
        }

        public void SaveState()
        {
            if (this.tree.Model == null)
            {
                return;
            }

            var keys = new HashSet<string>();
            this.tree.Model.Foreach((model, path, iter) =>
            {
                if (model.IterHasChild(iter) && this.tree.GetRowExpanded(path))
                {
                    keys.Add(GetKey(model, iter));
                }

                return false;
            });

            this.expandedKeys = keys;
        }

        private static string GetKey(ITreeModel model, TreeIter iter)
        {
            // The prefixes keep tag kinds apart, so a folder "5" and a node 5 give "group:5" and
            // "node:5". Rows with any other tag all share the empty key, so they are saved and
            // restored together.
            switch (model.GetValue(iter, ConnectionTreeView.CONN_TREE_COLUMN_TAG))
            {
                case Connection connection:
                    return "entry:" + connection.ID;
                case StringTag group:
                    return "group:" + group.Value;
                case IntTag node:
                    return "node:" + node.Value;
                default:
                    return string.Empty;
            }
        }
    }
}
