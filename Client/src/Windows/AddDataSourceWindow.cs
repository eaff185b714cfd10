/*
 * Shows a modal dialog where the user picks one data source type from a flow box, narrowed by a
 * category tree. The constructor fills the tree with an "All" root holding two child rows, each
 * storing a category number 0, 1 or 2 in its third column, and adds one entry per data source to
 * the flow box. Selecting a tree row copies that number into currentCategory and refilters the
 * flow box. The filter also hides internal sources and, unless the option is on, deprecated ones.
 * The caller reads SelectedDataSource after the dialog answers Accept.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;
using Daldevel.Utils;

namespace Client.Windows
{
	public class AddDataSourceWindow : BaseModalDialog
	{
        [Builder.ObjectAttribute]
		private readonly global::Gtk.Button butOk;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.TreeView tvSources;

        [Builder.ObjectAttribute]
		private readonly global::Gtk.FlowBox fbDataSources;
        /// <summary>
        /// Category number read from the tree's third column: 0 shows every category, 1 Individual,
        /// and any other value Team.
        /// </summary>
        private int currentCategory;
        /// <summary>
        /// Sources given to the flow box, fixed once the constructor has run.
        /// </summary>
        private readonly BaseConnectionDataSource[] dataSources;

		#region Constructor
		/// <summary>
		/// Passing an empty array makes the private constructor fall back to every registered data
		/// source type.
		/// </summary>
		public AddDataSourceWindow() : this(new BaseConnectionDataSource[0], BuilderHelper.CreateBuilder("Windows.AddDataSourceWindow"))
		{}
		public AddDataSourceWindow(BaseConnectionDataSource[] supportedDataSources) : this(supportedDataSources, BuilderHelper.CreateBuilder("Windows.AddDataSourceWindow"))
		{}
		private AddDataSourceWindow(BaseConnectionDataSource[] supportedDataSources, Builder builder) : base(builder.GetRawOwnedObject("AddDataSourceWindow"))
		{
			// Autoconnect runs first so the [Builder.Object] fields are bound before the
			// constructor uses them.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// Data sources
			dataSources = supportedDataSources.IsEmpty() ? DataSourceTypeManager.DataSourceTypes : supportedDataSources;

			// Feed tree view
			var treeStore = tvSources.Model as TreeStore;
			// The third value is the category number that GetSelectedCategory reads back later;
			// the Individual and Team rows are appended under this root.
			var allIter = treeStore?.AppendValues(ImageResources.NavAllSmall.ToPixbuf(), UIResources.lblAll, 0) ?? TreeIter.Zero;
			treeStore?.AppendValues(allIter, ImageResources.NavDocumentSmall.ToPixbuf(), UIResources.lblIndividual, 1);
			treeStore?.AppendValues(allIter, ImageResources.NavDataSourcesSmall.ToPixbuf(), UIResources.lblTeam, 2);
			// Expands the root so both child categories are visible when the dialog opens.
			tvSources.ExpandRow(tvSources.Model.GetPath(allIter), false);

			// Feed the flow box
			fbDataSources.FilterFunc = FilterDataSources;
			fbDataSources.SortFunc = SortDataSources;
			foreach (var dataSource in dataSources)
			{
				var entry = new DataSourceEntry(dataSource);
				fbDataSources.Add(entry);
			}
			// Re-sorts all entries at once after the loop, ordering them through SortDataSources.
			fbDataSources.InvalidateSort();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the first selected entry's source, or null when nothing is selected; reading it
		/// while a source is selected also enables the OK button.
		/// </summary>
		public BaseConnectionDataSource SelectedDataSource
		{
			get
			{
				var list = fbDataSources.SelectedChildren;
				if (list.Count > 0 && list[0] is DataSourceEntry entry)
				{
					butOk.Sensitive = true;
					return entry.DataSource;
				}

				return null;
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Returning false hides the child, so a child that is not a DataSourceEntry is never
		/// shown.
		/// </summary>
		private bool FilterDataSources(FlowBoxChild child)
		{
			// Filter internal connection
			if (!(child is DataSourceEntry entry))
				return false;

			var dataSource = entry.DataSource;
			if (dataSource.IsInternal)
				return false;

			// Filter deprecated data source
			if (dataSource.IsDeprecated && !OptionManager.Options.ShowDeprecatedDataSource)
				return false;

			// Filter by category
			switch (currentCategory)
			{
				// Category 0 is the All row; 2 and any unknown number fall to the Team test in the
				// default case.
				case 0:
					return true;
				case 1:
					return (dataSource.DataSourceCategory == DataSourceCategory.Individual);
				default:
					return (dataSource.DataSourceCategory == DataSourceCategory.Team);
			}
		}

		private int GetSelectedCategory()
		{
			// With no row selected the category falls back to 0, which shows all sources.
			if (tvSources.Selection.GetSelected(out var model, out var iter))
			{
				// Column 2 holds the int stored at construction, so selecting the Team row yields
				// 2.
				return (int)model.GetValue(iter, 2);
			}
			return 0;
		}

		/// <summary>
		/// Respond comes before Hide so the caller's Run returns Cancel.
		/// </summary>
		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private void OnCategoryChanged(object sender, EventArgs args)
		{
			currentCategory = GetSelectedCategory();
			// The filter is invalidated so FilterDataSources runs again with the new
			// currentCategory.
			fbDataSources.InvalidateFilter();
		}

		private void OnChildActivated(object sender, ChildActivatedArgs args)
		{
			// Activating an entry accepts the dialog as if OK had been pressed.
			OnOK(this, EventArgs.Empty);
		}

		private void OnDataSourceChanged(object sender, EventArgs args)
		{
			var list = fbDataSources.SelectedChildren;
			// Without a usable selection OK is disabled, so the dialog cannot accept without a
			// source.
			if (list.Count == 0 || !(list[0] is DataSourceEntry entry))
			{
				butOk.Sensitive = false;
				return;
			}

			// Controls active state
			((FlowBox)sender).SelectChild(entry);
			butOk.Sensitive = true;
		}

		private void OnOK(object sender, EventArgs args)
		{
			Respond(ResponseType.Accept);
			Hide();
		}

		/// <summary>
		/// Saves the toggle at once, then refilters so deprecated entries appear or vanish right
		/// away.
		/// </summary>
		private void OnShowDepricatedToggled(object sender, EventArgs args)
		{
			if (!(sender is CheckButton button))
				return;
			OptionManager.Options.ShowDeprecatedDataSource = button.Active;
			OptionManager.SaveOptions(false);
			fbDataSources.InvalidateFilter();
		}

		/// <summary>
		/// Children that are not entries sort after entries. Entries are ordered by TypeName using
		/// ordinal comparison, so "Zeta" comes before "alpha" because uppercase letters have lower
		/// code points.
		/// </summary>
		private int SortDataSources(FlowBoxChild child1, FlowBoxChild child2)
		{
			if (!(child1 is DataSourceEntry entry1))
				return 1;
			if (!(child2 is DataSourceEntry entry2))
				return -1;
			return string.Compare(entry1.DataSource.TypeName, entry2.DataSource.TypeName, StringComparison.Ordinal);
		}
		#endregion
	}
}
