/*
 * Collects the Duo two-factor settings (integration key, secret key, API host name and user name)
 * in a modal dialog built on TwoFactorWindow. The four getter properties read their entries
 * directly, with no copy kept. Both Check and Validate pass those values to the supplied
 * ISecurityManager. Validate accepts and hides only when that check passes, while Check runs the
 * same test and leaves the dialog open.
 */
using System;

using Gdk;
using Gtk;

using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager;

namespace Client.Windows.TwoFactorAuthentication
{
    public class DuoFactorWindow : TwoFactorWindow
    {
        [Builder.Object] readonly Image imgDuoFactor;
        [Builder.Object] readonly Entry txtIntegrationKey;
        [Builder.Object] readonly Entry txtSecretKey;
        [Builder.Object] readonly Entry txtApiHostname;
        [Builder.Object] readonly Entry txtDuoUsername;
        [Builder.Object] readonly Button butCancel;
        [Builder.Object] readonly Button butValidate;
        [Builder.Object] readonly Button butCheck;

        /// <summary>
        /// Performs the actual Duo check; it comes from the caller and must be non-null before
        /// Check or Validate is pressed.
        /// </summary>
        private ISecurityManager manager;

        public DuoFactorWindow(bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager) : this(canConfigureLater, dataSource, twoFactorUsageMode, manager, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.DuoFactorWindow"))
        {
        }

        /// <summary>
        /// canConfigureLater goes only to the base class; dataSource and the usage mode are stored
        /// in public properties for the caller to read.
        /// </summary>
        private DuoFactorWindow(bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager, Builder builder) : base(canConfigureLater, builder.GetRawOwnedObject("DuoFactorWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.imgDuoFactor.Pixbuf = ImageResources.DashboardDuoLarge;

            this.DataSource = dataSource;
            this.TwoFactorUsageMode = twoFactorUsageMode;

            this.manager = manager;
        }

        public BaseConnectionDataSource DataSource { get; set; }

        public TwoFactorUsageMode TwoFactorUsageMode { get; set; }

        public string AccountName { get; set; }

        public string Key { get; set; }

        public string integrationKey
        {
            get { return this.txtIntegrationKey.Text; }
        }

        public string secretKey
        {
            get { return this.txtSecretKey.Text; }
        }

        public string apiHostname
        {
            get { return this.txtApiHostname.Text; }
        }

        public string duoUsername
        {
            get { return this.txtDuoUsername.Text; }
        }

        void OnValidate(object sender, EventArgs args)
        {
            // A failed check returns without a response, leaving the dialog open for another try.
            if (!this.IsDuoInfoValid())
            {
                return;
            }

            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnCheck(object sender, EventArgs args)
        {
            // The result is discarded; this button only produces whatever feedback the manager's
            // check gives.
            this.IsDuoInfoValid();
        }

        private bool IsDuoInfoValid()
        {
            return this.manager.IsDuoInfoValid(this.integrationKey, this.secretKey, this.apiHostname, this.duoUsername);
        }
    }
}
