using System;
using System.Linq;
using Client.Helpers;
using Client.Widgets;
using Gtk;
using DataRow = Core.DataRow;
using DataTable = Core.DataTable;

namespace Client.Windows.Select
{
    /// <summary>
    /// Lets the user pick a row of a table, showing the bound columns; hides itself on its answer.
    /// </summary>
    public class SelectFromListWindow : BaseModalDialog
    {
        [Builder.Object] private readonly TreeView treeList;

        private readonly DataTable table;

        public SelectFromListWindow(DataTable table, ColumnBinding[] columns) : this(table, columns, BuilderHelper.CreateBuilder("Windows.Select.SelectFromListWindow"))
        {
        }

        private SelectFromListWindow(DataTable table, ColumnBinding[] columns, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.table = table;

            // One text column per binding, then the index of the row in the table.
            var store = new ListStore(columns.Select(c => typeof(string)).Concat(new[] { typeof(int) }).ToArray());
            for (var i = 0; i < columns.Length; i++)
            {
                this.treeList.AppendColumn(new TreeViewColumn(columns[i].HeaderText, new CellRendererText(), "text", i) { Resizable = true });
            }

            for (var r = 0; r < table.Rows.Count; r++)
            {
                var row = table.Rows[r];
                store.AppendValues(columns.Select(c => (object)row[c.DataPropertyName]?.ToString()).Concat(new object[] { r }).ToArray());
            }

            this.treeList.Model = store;
            this.treeList.RowActivated += (sender, args) => this.Respond(ResponseType.Ok);
            this.Response += (sender, args) => this.Hide();
        }

        /// <summary>
        /// The row selected; null when none is.
        /// </summary>
        public DataRow Database => this.treeList.Selection.GetSelected(out var model, out var iter) ? this.table.Rows[(int)model.GetValue(iter, model.NColumns - 1)] : null;
    }
}
