/*
 * Builds a modal OK/Cancel dialog that lists each safe as a top-level row, with that safe's
 * accounts nested under it, and exposes the chosen account. Each row keeps its display text in
 * column 0 and its account object in column 1. Safe rows hold null there, so SelectedAccount gives
 * null when a safe is picked. Activating any row answers Ok.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Select
{
    /// <summary>
    /// Picks an account of a SolroTiark vault: each safe given, with its accounts under it as the
    /// session reads them; the account with the given ID starts selected.
    /// </summary>
    public class SelectSolroTiarkAccountWindow : Dialog
    {
        private readonly TreeView tree;

        public SelectSolroTiarkAccountWindow(string[] safes, string url, string applicationName, string sessionToken, string accountID)
            : base(BusinessResources.CredentialResolverConnectionType_SolroTiark, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOK, ResponseType.Ok)
        {
            // Column 1 keeps the account object so SelectedAccount can read it back from the
            // selected row.
            var store = new TreeStore(typeof(string), typeof(SolroTiarkAccount));
            this.tree = new TreeView(store) { HeadersVisible = false };
            this.tree.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
            this.tree.RowActivated += (sender, args) => this.Respond(ResponseType.Ok);
            TreeIter? current = null;
            foreach (var safe in safes)
            {
                var node = store.AppendValues(safe, null);
                // Accounts are fetched with one request per safe inside the constructor, so the
                // dialog opens only after every request has returned.
                foreach (var account in SolroTiarkManager.GetAccounts(url, applicationName, sessionToken, safe, null))
                {
                    var iter = store.AppendValues(node, account.Name + " (" + account.UserName + ")", account);
                    // If several accounts match accountID, the last one appended wins. For
                    // example, a match in the first safe and another in the second leaves the
                    // second one selected.
                    current = account.ID == accountID ? iter : current;
                }
            }

            // Expanding every safe before selecting makes the preselected account's row visible.
            this.tree.ExpandAll();
            if (current.HasValue)
            {
                this.tree.Selection.SelectIter(current.Value);
            }

            var scroll = new ScrolledWindow { HeightRequest = 300, WidthRequest = 400 };
            scroll.Add(this.tree);
            this.ContentArea.PackStart(scroll, true, true, 0);
            this.ShowAll();
        }

        /// <summary>
        /// The account selected; null when none is (or a safe is).
        /// </summary>
        public SolroTiarkAccount SelectedAccount => this.tree.Selection.GetSelected(out var model, out var iter) ? model.GetValue(iter, 1) as SolroTiarkAccount : null;
    }
}
