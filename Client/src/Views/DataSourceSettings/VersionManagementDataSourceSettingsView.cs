using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSourceSettings
{
    /// <summary>
    /// The version management page of a data source's system settings: whether the data source
    /// keeps the earlier versions of its entries, and the deletion of the versions older than a
    /// number of days (the record of deleted entries is kept). It has nothing to save.
    /// </summary>
    public class VersionManagementDataSourceSettingsView : Box, ISettingPage
    {
        [Builder.Object]
        private readonly Label lblHistoryState;

        [Builder.Object]
        private readonly SpinButton spnDays;

        [Builder.Object]
        private readonly Button butDeleteVersions;

        private readonly BaseConnectionDataSource dataSource;

        public VersionManagementDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSourceSettings.VersionManagementDataSourceSettingsView"))
        {
        }

        private VersionManagementDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;

            var log = dataSource?.Log;
            this.lblHistoryState.Text = log != null && log.IsVersionHistorySupported ? UIResources.lblVersionHistoryKept : UIResources.lblVersionHistoryNotKept;
            var canDelete = log != null && log.IsVersionHistoryDeleteSupported;
            this.spnDays.Sensitive = canDelete;
            this.butDeleteVersions.Sensitive = canDelete;
        }

        public bool Save()
        {
            return true;
        }

        private void OnDeleteVersions(object sender, EventArgs args)
        {
            var days = this.spnDays.ValueAsInt;
            if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.AreYouSureYouWantToDeleteTheVersionsOlderThanXDays, days)) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            if (!this.dataSource.Log.DeleteEntryHistory(DateTime.Now.AddDays(-days)))
            {
                UIService.ShowErrorMessage(MsgResources.TheVersionsCouldNotBeDeleted);
            }
        }
    }
}
