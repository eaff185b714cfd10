/*
 * Describes the Bitwarden credential type in the password-manager category. When an entry is set
 * to always prompt with a list, BrowseDynamicValue resolves the entry's variables and takes the
 * master password either from the entry or from a prompt. It then initializes the Bitwarden
 * service with the email, password and custom URL, and only after that shows the entry picker. The
 * chosen account's ID and name become the dynamic value and its description.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BitwardenCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category { get => CredentialCategory.PasswordManagers; }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Serializing, replacing variables in the text and deserializing yields an entry whose
            // email, password and URL are already resolved.
            credentials = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials), true);
            string masterPassword = credentials.Credentials.BitwardenPassword;


            // A prompted password replaces the stored one; an empty or cancelled prompt ends the
            // browse as unsuccessful.
            if (credentials.Credentials.BitwardenAlwaysPromptForPassword)
            {
                masterPassword = UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge);

                if (string.IsNullOrEmpty(masterPassword))
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }
            }

            // Initialization must succeed before the picker opens; on failure an error naming
            // Bitwarden is shown.
            if (!BitwardenService.Initialize(credentials.Credentials.BitwardenEmail, masterPassword, credentials.Credentials.BitwardenCustomUrl))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden), false);
                return new CredentialDynamicParameterBrowseResult(false);
            }

            ISelectBitwardenPasswordEntryResult password = UIService.ShowSelectBitwardenEntry(credentials.Credentials.BitwardenEmail, masterPassword, credentials.Credentials.BitwardenCustomUrl);

            // Cancelling, or closing with no account selected, yields an unsuccessful result.
            if(password.Cancelled || password.SelectedAccount == null)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }
            var selectedAccount = password.SelectedAccount;

            return new CredentialDynamicParameterBrowseResult(true, selectedAccount.Id, selectedAccount.Name);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialBitwardenResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Requires both the Bitwarden credential type and the always-prompt-with-list flag.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.Bitwarden &&
                connection.Credentials.BitwardenAlwaysPromptWithList;
        }

        public BitwardenCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Bitwarden, CredentialResolverConnectionType.Bitwarden, SvgNames.Bitwarden)
        {
        }
    }
}
