/*
 * Starts the whole program on a vault of three entries and checks which tree rows show before and
 * after typing a search. FindAll walks a widget tree depth first, and VisibleRows lists the names
 * in the rows whose parent is expanded.
 */
using System;
using System.Linq;
using System.Threading;
using Client;
using Client.Views.Controls;
using Client.Windows;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's own start, up to the shown main window, with a settings folder of its own.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartShowsTheVaultAndTheSearchFiltersIt()
        {
            EntryWindowTests.WithProgram(@"<Connections>
  <Connection><ConnectionType>Container</ConnectionType><Group>Servers</Group><Name>Servers</Name></Connection>
  <Connection><ConnectionType>Putty</ConnectionType><Group>Servers\Linux</Group><Name>Build box</Name></Connection>
  <Connection><ConnectionType>VNC</ConnectionType><Name>Lab desktop</Name></Connection>
</Connections>", () =>
            {
                var window = (MainWindow)Client.UIManager.FrmMain;
                // Build box sits under the collapsed Servers\Linux group, so it is not listed
                // while nothing is expanded.
                Assert.Equal(new[] { "Local Data Source", "Servers", "Lab desktop" }, VisibleRows(window.TreeSource as TreeView, false));

                var search = FindAll<SearchEntry>(window).Single();
                search.Text = "build";
                // The loop runs for 1.5 s so the search has been applied before the rows are read.
                TestSettings.RunLoop(TimeSpan.FromSeconds(1.5));

                // After filtering and expanding every row, only the matching entry and its group
                // path remain, along with the data source root.
                Assert.Equal(new[] { "Local Data Source", "Servers", "Linux", "Build box" }, VisibleRows(window.TreeSource as TreeView, true));
            });
        }

        internal static T[] FindAll<T>(Widget widget) where T : Widget
        {
            // The widget itself comes first, then each container child is searched recursively, so
            // matches come parents before children in depth-first order.
            var found = widget is T match ? new[] { match } : new T[0];
            return widget is Container container ? found.Concat(container.Children.SelectMany(FindAll<T>)).ToArray() : found;
        }

        /// <summary>
        /// The names of the rows that the tree shows, expanding every row first when asked.
        /// </summary>
        private static string[] VisibleRows(TreeView tree, bool expandAll)
        {
            if (expandAll)
            {
                tree.ExpandAll();
            }

            var rows = new System.Collections.Generic.List<string>();
            tree.Model.Foreach((model, path, iter) =>
            {
                // A top-level row always counts; a deeper row counts when its parent path, its
                // indices without the last one, is expanded. For example, row 0:1:0 counts when
                // 0:1 is expanded.
                if (path.Depth == 1 || tree.GetRowExpanded(new TreePath(path.Indices.Take(path.Depth - 1).ToArray())))
                {
                    // Column 1 of the model holds the row's name.
                    rows.Add((string)model.GetValue(iter, 1));
                }

                // Returning false keeps Foreach going over every row.
                return false;
            });
            return rows.ToArray();
        }
    }
}
