using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Entries made from the user's templates and personal settings.
    /// </summary>
    public static class TemplateService
    {
        /// <summary>
        /// The user's personal credentials (OptionService.Options.MyPersonalCredentials) as a
        /// credential entry. When the user has none: null, or with createIfMissing an empty one,
        /// which is kept in the options for the user to fill.
        /// </summary>
        public static Connection CreateMyPersonalCredentials(bool createIfMissing = true)
        {
            var options = OptionService.Options;
            if (options.MyPersonalCredentials == null)
            {
                if (!createIfMissing)
                {
                    return null;
                }

                options.MyPersonalCredentials = new CredentialsConnection();
            }

            return new Connection
            {
                ConnectionType = ConnectionType.Credential,
                Name = Properties.UIResources.lblMyPersonalCredentials,
                Credentials = options.MyPersonalCredentials.Clone()
            };
        }

        /// <summary>
        /// The private key of the user's personal credentials, with its override user name and
        /// password, as a credential entry holding nothing else. Callers use it as it is, so it is
        /// never null: without personal credentials it holds no key (and, with createIfMissing,
        /// empty personal credentials are kept in the options for the user to fill).
        /// </summary>
        public static Connection CreateMyPersonalPrivateKey(bool createIfMissing = true)
        {
            var personalCredentials = CreateMyPersonalCredentials(createIfMissing);
            var credentials = new CredentialsConnection();
            credentials.SetPrivateKey(personalCredentials?.Credentials.ToPrivateKey());

            return new Connection
            {
                ConnectionType = ConnectionType.Credential,
                Name = Properties.UIResources.lblMyPersonalCredentials,
                Credentials = credentials
            };
        }
    }
}
