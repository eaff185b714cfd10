namespace Client.Views.Preferences.GeneralPreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;

    /// <summary>
    /// Settings page for the online service (offered on development machines only): the address
    /// the program reaches it at.
    /// </summary>
    public class CloudGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly Entry txtRDMOUrl;

        public CloudGeneralPreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.GeneralPreferences.CloudGeneralPreferencesView"))
        {
        }

        private CloudGeneralPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(CloudGeneralPreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "cloud";
            Title = UIResources.lblCloud;

            txtRDMOUrl.Text = OptionManager.Options.RDMOUrl ?? string.Empty;
        }

        /// <summary>
        /// An address that is not an absolute http or https URL is refused, with the reason.
        /// </summary>
        public bool Save()
        {
            var url = txtRDMOUrl.Text.Trim();
            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri) || (uri.Scheme != System.Uri.UriSchemeHttp && uri.Scheme != System.Uri.UriSchemeHttps))
            {
                global::Client.UIManager.ShowValidationMessage(MsgResources.TheUrlIsInvalid);
                return false;
            }

            OptionManager.Options.RDMOUrl = url;
            return true;
        }
    }
}
