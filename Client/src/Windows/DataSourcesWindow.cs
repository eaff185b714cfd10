using System;
using System.Linq;
using Client.Helpers;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// The data sources (the ribbon's Data Sources): the list, the current one in bold, and the
    /// means to add one of a chosen kind, edit one's settings, delete one, and switch to one.
    /// The main window's data source chooser follows each change.
    /// </summary>
    public class DataSourcesWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly TreeView treeDataSources;

        [Builder.Object]
        private readonly ListStore dataSourcesStore;

        [Builder.Object]
        private readonly Button butEdit;

        [Builder.Object]
        private readonly Button butDelete;

        [Builder.Object]
        private readonly Button butSwitch;

        public DataSourcesWindow() : this(BuilderHelper.CreateBuilder("Windows.DataSourcesWindow"))
        {
        }

        private DataSourcesWindow(Builder builder) : base(builder.GetRawOwnedObject("DataSourcesWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.RefreshList(DataSourceService.DataSource);
        }

        /// <summary>
        /// The data source of the selected row; null when none is selected.
        /// </summary>
        private BaseConnectionDataSource SelectedDataSource
        {
            get
            {
                if (!this.treeDataSources.Selection.GetSelected(out var model, out var iter))
                {
                    return null;
                }

                var index = model.GetPath(iter).Indices[0];
                return DataSourceService.DataSources.ElementAtOrDefault(index);
            }
        }

        /// <summary>
        /// Edits the data source in the view of its kind; true when the user saved it.
        /// </summary>
        private static bool EditDataSource(BaseConnectionDataSource dataSource)
        {
            var window = new EditDataSourceWindow(dataSource);
            try
            {
                return (ResponseType)window.Run() == ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Lets the main window show the list of data sources and, when asked, the current one's
        /// entries again.
        /// </summary>
        private static void RefreshMainWindow(bool refreshView)
        {
            (UIManager.FrmMain as MainWindow)?.RefreshDataSources();
            if (refreshView)
            {
                UIManager.FrmMain?.RefreshView(true);
            }
        }

        /// <summary>
        /// Asks the kind of the new data source, then its settings; the new data source joins the
        /// list.
        /// </summary>
        private void OnAdd(object sender, EventArgs args)
        {
            BaseConnectionDataSource dataSourceType;
            var addWindow = new AddDataSourceWindow(BaseDataSourceView.SupportedDataSourceTypes);
            try
            {
                if ((ResponseType)addWindow.Run() != ResponseType.Accept)
                {
                    return;
                }

                dataSourceType = addWindow.SelectedDataSource;
            }
            finally
            {
                addWindow.Destroy();
            }

            var dataSource = DataSourceTypeManager.CreateDataSource(dataSourceType);
            if (dataSource == null || !EditDataSource(dataSource))
            {
                return;
            }

            DataSourceService.AddDataSource(dataSource);
            this.RefreshList(dataSource);
            RefreshMainWindow(false);
        }

        private void OnClose(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Close);
            this.Hide();
        }

        /// <summary>
        /// Takes the selected data source out of the list, once the user agrees; the current one
        /// stays.
        /// </summary>
        private void OnDelete(object sender, EventArgs args)
        {
            var dataSource = this.SelectedDataSource;
            if (dataSource == null)
            {
                return;
            }

            if (dataSource == DataSourceService.DataSource)
            {
                UIService.ShowValidationMessage(MsgResources.TheCurrentDataSourceCannotBeDeleted);
                return;
            }

            if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.AreYouSureYouWantToDeleteX, dataSource.Name)) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            DataSourceService.RemoveDataSource(dataSource);
            this.RefreshList(DataSourceService.DataSource);
            RefreshMainWindow(false);
        }

        /// <summary>
        /// Edits a copy of the selected data source, which replaces it once saved; the current
        /// data source is opened again with its new settings.
        /// </summary>
        private void OnEdit(object sender, EventArgs args)
        {
            var dataSource = this.SelectedDataSource;
            if (dataSource == null || !BaseDataSourceView.IsSupported(dataSource))
            {
                return;
            }

            var copy = dataSource.Clone();
            if (!EditDataSource(copy))
            {
                return;
            }

            copy.SaveConnection();
            var isCurrent = dataSource == DataSourceService.DataSource;
            if (isCurrent)
            {
                DataSourceService.ChangeDataSource(dataSource);
            }

            this.RefreshList(dataSource);
            RefreshMainWindow(isCurrent);
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            this.OnEdit(sender, args);
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            var dataSource = this.SelectedDataSource;
            this.butEdit.Sensitive = BaseDataSourceView.IsSupported(dataSource);
            this.butDelete.Sensitive = dataSource != null && dataSource != DataSourceService.DataSource;
            this.butSwitch.Sensitive = dataSource != null && dataSource != DataSourceService.DataSource;
        }

        /// <summary>
        /// Makes the selected data source the current one; the main window shows its entries.
        /// </summary>
        private void OnSwitch(object sender, EventArgs args)
        {
            var dataSource = this.SelectedDataSource;
            if (dataSource == null || dataSource == DataSourceService.DataSource)
            {
                return;
            }

            DataSourceService.ChangeDataSource(dataSource);
            this.RefreshList(dataSource);
            RefreshMainWindow(true);
        }

        /// <summary>
        /// Fills the list again (image, name, description; the current data source in bold) and
        /// selects the data source given.
        /// </summary>
        private void RefreshList(BaseConnectionDataSource selected)
        {
            this.dataSourcesStore.Clear();
            foreach (var dataSource in DataSourceService.DataSources)
            {
                var iter = this.dataSourcesStore.AppendValues(dataSource.ImageSmall?.ToPixbuf(), dataSource.Name, dataSource.Description, dataSource == DataSourceService.DataSource ? 700 : 400);
                if (dataSource == selected)
                {
                    this.treeDataSources.Selection.SelectIter(iter);
                }
            }

            this.OnSelectionChanged(this, EventArgs.Empty);
        }
    }
}
