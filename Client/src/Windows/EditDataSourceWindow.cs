using System;
using Client.Helpers;
using Client.Views.DataSources;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Edits the settings of one data source in the view of its kind. OK saves the view onto the
    /// data source and answers Ok; a view that refuses (a missing name, say) keeps the window
    /// open. The caller keeps the data source in the list.
    /// </summary>
    public class EditDataSourceWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Box boxView;

        private readonly BaseDataSourceView view;

        public EditDataSourceWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Windows.EditDataSourceWindow"))
        {
        }

        private EditDataSourceWindow(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("EditDataSourceWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Title = string.IsNullOrEmpty(dataSource.Name) ? dataSource.TypeName : dataSource.Name + " (" + dataSource.TypeName + ")";
            this.view = BaseDataSourceView.Create(dataSource, dataSource.IsInternal);
            if (this.view != null)
            {
                this.boxView.PackStart(this.view, true, true, 0);
                this.view.ShowAll();
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            if (this.view == null || !this.view.Save())
            {
                return;
            }

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
