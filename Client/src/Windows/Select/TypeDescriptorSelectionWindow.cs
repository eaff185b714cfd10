using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows.Select
{
    /// <summary>
    /// The type picker: lists the types an entry of one kind can have (session, folder, data
    /// entry or credential types), filtered by the search text; OK answers with the response the
    /// caller waits for (Ok here) once a type is picked, and SelectedDescriptor holds it.
    /// </summary>
    public class TypeDescriptorSelectionWindow : BaseModalDialog
    {
        private const int COLUMN_IMAGE = 0;
        private const int COLUMN_NAME = 1;
        private const int COLUMN_KIND = 2;
        private const int COLUMN_DESCRIPTOR = 3;

        [Builder.Object]
        private readonly SearchEntry txtSearch;

        [Builder.Object]
        private readonly TreeView lstTypes;

        [Builder.Object]
        private readonly ListStore typeStore;

        [Builder.Object]
        private readonly TreeViewColumn colKind;

        private readonly KeyValuePair<IConnectionTypeDescriptor, string>[] descriptors;

        private readonly ResponseType okResponse;

        /// <summary>
        /// The picker of the types of the kind the entry type belongs to, the given descriptor
        /// picked first.
        /// </summary>
        public TypeDescriptorSelectionWindow(ConnectionType connectionType, IConnectionTypeDescriptor selectedDescriptor)
            : this(new[] { ConnectionEditorManager.GetItemType(connectionType) }, selectedDescriptor, ResponseType.Ok, BuilderHelper.CreateBuilder("Windows.Select.TypeDescriptorSelectionWindow"))
        {
        }

        /// <summary>
        /// The picker of the types a new item of the kind can have.
        /// </summary>
        public TypeDescriptorSelectionWindow(ItemTypeEnum itemType, IConnectionTypeDescriptor selectedDescriptor = null)
            : this(new[] { itemType }, selectedDescriptor, ResponseType.Ok, BuilderHelper.CreateBuilder("Windows.Select.TypeDescriptorSelectionWindow"))
        {
        }

        /// <summary>
        /// The picker of the types of the kinds given, answering with okResponse.
        /// </summary>
        protected TypeDescriptorSelectionWindow(ItemTypeEnum[] itemTypes, IConnectionTypeDescriptor selectedDescriptor, ResponseType okResponse, Builder builder)
            : base(builder.GetRawOwnedObject("TypeDescriptorSelectionWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.okResponse = okResponse;
            this.descriptors = itemTypes
                .SelectMany(kind => ConnectionEditorManager.GetDescriptors(kind).Select(d => new KeyValuePair<IConnectionTypeDescriptor, string>(d, EnumHelper.GetLocalizedName(kind))))
                .ToArray();
            this.colKind.Visible = itemTypes.Length > 1;
            this.Fill(string.Empty, selectedDescriptor);
        }

        public IConnectionTypeDescriptor SelectedDescriptor { get; private set; }

        /// <summary>
        /// Shows the search box (it is shown unless the caller hides it).
        /// </summary>
        protected bool SearchVisible
        {
            get => this.txtSearch.Visible;
            set => this.txtSearch.Visible = value;
        }

        /// <summary>
        /// Whether the descriptor matches the search text: by its name or one of its keywords,
        /// ignoring case.
        /// </summary>
        private static bool Matches(IConnectionTypeDescriptor descriptor, string search)
        {
            if (string.IsNullOrWhiteSpace(search))
            {
                return true;
            }

            search = search.Trim();
            if ((descriptor.Name ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return true;
            }

            var keywords = (descriptor as ITypeDescriptor)?.Keywords ?? new string[0];
            return keywords.Any(k => (k ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        private void Fill(string search, IConnectionTypeDescriptor selected)
        {
            this.typeStore.Clear();
            TreeIter? toSelect = null;
            foreach (var pair in this.descriptors.Where(p => Matches(p.Key, search)))
            {
                var descriptor = pair.Key;
                var iter = this.typeStore.AppendValues(descriptor.GetSmallImage(descriptor.SubType)?.ToPixbuf(), descriptor.Name, pair.Value, descriptor);
                if (selected != null && toSelect == null && IsSame(descriptor, selected))
                {
                    toSelect = iter;
                }
            }

            if (toSelect == null && this.typeStore.GetIterFirst(out var first))
            {
                toSelect = first;
            }

            if (toSelect.HasValue)
            {
                this.lstTypes.Selection.SelectIter(toSelect.Value);
                this.lstTypes.ScrollToCell(this.typeStore.GetPath(toSelect.Value), null, false, 0, 0);
            }
        }

        private static bool IsSame(IConnectionTypeDescriptor descriptor, IConnectionTypeDescriptor other)
        {
            return ReferenceEquals(descriptor, other) || (descriptor.GetType() == other.GetType() && descriptor.IsOfType(other.TypeValue, other.SubType));
        }

        private void Accept()
        {
            if (!this.lstTypes.Selection.GetSelected(out var model, out var iter))
            {
                return;
            }

            this.SelectedDescriptor = model.GetValue(iter, COLUMN_DESCRIPTOR) as IConnectionTypeDescriptor;
            if (this.SelectedDescriptor == null)
            {
                return;
            }

            this.Respond(this.okResponse);
            this.Hide();
        }

        #region Event handlers

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Accept();
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            this.Accept();
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            this.Fill(this.txtSearch.Text, this.SelectedDescriptor);
        }

        #endregion
    }
}
