using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Finds the user name, domain and password of one credential when an entry needs them: the
    /// credential type's descriptor makes one (CredentialResolverConnectionTypeDescriptor.
    /// CreateResolver) over a copy of the credential's section, and Execute fills the values.
    /// </summary>
    public abstract class CredentialResolver
    {
        /// <summary>
        /// The credential section the resolver was made for (a copy of the stored one).
        /// </summary>
        protected readonly CredentialsConnection credentialsConnection;

        protected CredentialResolver(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode)
        {
            this.credentialsConnection = credentialsConnection;
            this.CredentialResolveMode = credentialResolveMode;
        }

        public string AssociatedEmail { get; protected set; }

        /// <summary>
        /// Whether the credential may be used over an insecure channel.
        /// </summary>
        public bool CanUseInsecure { get; protected set; } = true;

        /// <summary>
        /// Whether the user may use the password to connect.
        /// </summary>
        public bool CanUsePassword { get; protected set; } = true;

        /// <summary>
        /// Whether the user may see the password.
        /// </summary>
        public bool CanViewPassword { get; protected set; } = true;

        /// <summary>
        /// How far the resolver may go (prompts, outside vaults); set before Execute.
        /// </summary>
        public CredentialResolveMode CredentialResolveMode { get; set; }

        /// <summary>
        /// The private key the credential holds, when it holds one.
        /// </summary>
        public DataPrivateKey DataPrivateKey { get; protected set; }

        /// <summary>
        /// A text that tells which account was used (e.g. the item picked from a list).
        /// </summary>
        public string Description { get; protected set; }

        public string Domain { get; protected set; }

        public string Password { get; protected set; }

        public string UPN { get; protected set; }

        public string UserName { get; protected set; }

        /// <summary>
        /// The dialogs the resolver may show (see Kernel.UIService: the resolvers reach its
        /// static dialogs as UIService.X and its instance ones as this.UIService.X).
        /// </summary>
        protected Kernel.UIService UIService { get; } = new Kernel.UIService();

        /// <summary>
        /// Fills UserName, Domain, Password, ... from the credential entry credConnection for the
        /// entry owner (null when the credential is used on its own) and the credentials of it
        /// named by destination; false when the credential cannot be resolved.
        /// </summary>
        public abstract bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination);

        /// <summary>
        /// Whether resolving asks the user something (a password, an item to pick).
        /// </summary>
        public virtual bool HasPromptForCredentials(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Puts the item the owner entry chose (its dynamic value for the destination) into the
        /// credential section before Execute; types that pick an item override it.
        /// </summary>
        public virtual void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
        }

        /// <summary>
        /// The item the owner entry chose for this destination: the dynamic value kept beside the
        /// credential link of its VPN, RD gateway, tools or its own credentials; empty when there is
        /// no owner or the destination keeps none.
        /// </summary>
        protected string GetCredentialDynamicValue(Connection owner, CredentialRepositoryDestination destination)
        {
            if (owner == null)
            {
                return string.Empty;
            }

            switch (destination)
            {
                case CredentialRepositoryDestination.None:
                case CredentialRepositoryDestination.ConnectionInformation:
                case CredentialRepositoryDestination.Proxy:
                    return owner.CredentialDynamicValue ?? string.Empty;
                case CredentialRepositoryDestination.VPN:
                case CredentialRepositoryDestination.Dialing:
                    return owner.VPN.CredentialDynamicValue ?? string.Empty;
                case CredentialRepositoryDestination.Gateway:
                case CredentialRepositoryDestination.GatewayServer:
                    return owner.RDP.GatewayCredentialDynamicValue ?? string.Empty;
                case CredentialRepositoryDestination.Tools:
                case CredentialRepositoryDestination.FileTransferProtocol:
                    return owner.Tools.CredentialDynamicValue ?? string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Takes the values of a data entry as they are stored in it.
        /// </summary>
        protected bool ResolveDataEntry(Connection dataEntry)
        {
            if (dataEntry == null)
            {
                return false;
            }

            this.UserName = dataEntry.DataEntry.UserName;
            this.Domain = dataEntry.DataEntry.Domain;
            this.Password = dataEntry.DataEntry.Password;
            this.AssociatedEmail = dataEntry.MetaInformation.AssociatedEmail;
            this.UPN = dataEntry.MetaInformation.UPN;
            return true;
        }

        /// <summary>
        /// Shows a message of the credential source, unless the resolver runs without a user
        /// (Internal or None), where it is only logged.
        /// </summary>
        protected void ShowMessage(string message)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Internal || this.CredentialResolveMode == CredentialResolveMode.None)
            {
                LogManager.LogInfo(message);
                return;
            }

            Kernel.UIService.ShowMessage(message);
        }

        /// <summary>
        /// Shows an error of the credential source, unless the resolver runs without a user
        /// (Internal or None), where it is only logged.
        /// </summary>
        protected void ShowErrorMessage(string message)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Internal || this.CredentialResolveMode == CredentialResolveMode.None)
            {
                LogManager.LogError(message);
                return;
            }

            Kernel.UIService.ShowErrorMessage(message);
        }
    }
}
