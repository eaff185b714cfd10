/*
 * Edits the two-factor setting of a data source. The combo lists the localized
 * TwoFactorAuthenticationType values with the given one active, and the key field is editable only
 * while the authenticator type is chosen. Nothing changes until the dialog answers Ok. OnResponse
 * then replaces Info with the chosen type and writes the trimmed key into the data source.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Gtk;

namespace Client.Windows.TwoFactorAuthentication
{
    /// <summary>
    /// Chooses the second factor of a data source, and the key of its authenticator app; Info is
    /// the given settings until OK gives new ones.
    /// </summary>
    public class TwoFactorConfigurationWindow : BaseModalDialog
    {
        [Builder.Object] private readonly ComboBox cbAuthenticationType;
        [Builder.Object] private readonly Entry txtGoogleAuthenticator;

        private readonly BaseConnectionDataSource dataSource;

        public TwoFactorConfigurationWindow(BaseConnectionDataSource dataSource, TwoFactorInfo info) : this(dataSource, info, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.TwoFactorConfigurationWindow"))
        {
        }

        private TwoFactorConfigurationWindow(BaseConnectionDataSource dataSource, TwoFactorInfo info, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;
            this.Info = info;
            // With no data source the key field starts empty, and OnResponse later writes nothing
            // back.
            this.txtGoogleAuthenticator.Text = dataSource?.GoogleAuthenticator ?? string.Empty;
            this.cbAuthenticationType.PopulateLocalized<TwoFactorAuthenticationType>(value => value == info.AuthenticationType);
            // Called once by hand so the key field's sensitivity matches the preselected type
            // before any change event fires.
            this.OnAuthenticationTypeChange(null, null);
            this.Response += this.OnResponse;
        }

        public TwoFactorInfo Info { get; private set; }

        /// <summary>
        /// Column 1 of the combo model holds the enum value; with no active row the type counts as
        /// None.
        /// </summary>
        private TwoFactorAuthenticationType CurrentType => this.cbAuthenticationType.GetActiveIter(out var iter) ? (TwoFactorAuthenticationType)this.cbAuthenticationType.Model.GetValue(iter, 1) : TwoFactorAuthenticationType.None;

        private void OnAuthenticationTypeChange(object sender, EventArgs args)
        {
            this.txtGoogleAuthenticator.Sensitive = this.CurrentType == TwoFactorAuthenticationType.GoogleAuth;
        }

        private void OnResponse(object sender, ResponseArgs args)
        {
            // Any other response, such as Cancel or closing the window, keeps Info as it was
            // given.
            if (args.ResponseId != ResponseType.Ok)
            {
                return;
            }

            this.Info = new TwoFactorInfo { AuthenticationType = this.CurrentType };
            if (this.dataSource != null && this.Info.AuthenticationType == TwoFactorAuthenticationType.GoogleAuth)
            {
                this.dataSource.GoogleAuthenticator = this.txtGoogleAuthenticator.Text.Trim();
            }
        }
    }
}
