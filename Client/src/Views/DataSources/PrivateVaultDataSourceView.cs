using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The private vault page of a data source's settings: the master key of the user's private
    /// vault, or that it is asked for each time.
    /// </summary>
    public class PrivateVaultDataSourceView : Box
    {
        [Builder.Object] private readonly Entry txtPrivateVaultMasterKey;
        [Builder.Object] private readonly CheckButton ckbPrivateVaultAlwaysAskMasterKey;

        public PrivateVaultDataSourceView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Views.DataSources.PrivateVaultDataSourceView"))
        {
        }

        private PrivateVaultDataSourceView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.txtPrivateVaultMasterKey.Text = dataSource.PrivateVaultMasterKeyPassword;
            this.ckbPrivateVaultAlwaysAskMasterKey.Active = dataSource.PrivateVaultPromptForMasterKeyPassword;
            this.OnAlwaysAskMasterKeyCheck(null, null);
        }

        /// <summary>
        /// Copies the settings onto the data source; false, after telling the user, when the key
        /// is neither given nor asked for.
        /// </summary>
        public bool SaveDataSource(BaseConnectionDataSource dataSource)
        {
            var prompt = this.ckbPrivateVaultAlwaysAskMasterKey.Active;
            if (!prompt && string.IsNullOrEmpty(this.txtPrivateVaultMasterKey.Text))
            {
                UIService.ShowValidationMessage(MsgResources.ThePrivateVaultMasterKeyIsRequired);
                return false;
            }

            dataSource.PrivateVaultConnectionType = Daldevel.RemoteDesktopManager.PrivateVaultConnectionType.MasterKeyPassword;
            dataSource.PrivateVaultPromptForMasterKeyPassword = prompt;
            dataSource.PrivateVaultMasterKeyPassword = prompt ? string.Empty : this.txtPrivateVaultMasterKey.Text;
            return true;
        }

        private void OnAlwaysAskMasterKeyCheck(object sender, EventArgs args)
        {
            this.txtPrivateVaultMasterKey.Sensitive = !this.ckbPrivateVaultAlwaysAskMasterKey.Active;
        }
    }
}
