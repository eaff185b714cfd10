using System;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credentials section of an entry. For a credential entry it is the credential itself:
    /// its type (CredentialType, ConnectionSubType) and the values that type keeps; for the other
    /// entries it holds their embedded credentials (the user name, domain and password of types
    /// that have no section of their own). CredentialTypeManager finds the type's descriptor and
    /// resolver from CredentialType and ConnectionSubType.
    /// </summary>
    [Serializable]
    public class CredentialsConnection
    {
        /// <summary>
        /// The API identifier of an API key credential.
        /// </summary>
        public string APIID { get; set; }

        public string APIKey { get; set; }

        /// <summary>
        /// The address of the service an API key credential is for.
        /// </summary>
        public string APIUrl { get; set; }

        /// <summary>
        /// Whether a Key Vault secret is picked from a list each time rather than kept.
        /// </summary>
        public bool AzureKeyVaultAlwaysPromptWithList { get; set; }

        public string AzureKeyVaultClientID { get; set; }

        public string AzureKeyVaultClientSecret { get; set; }

        public string AzureKeyVaultURL { get; set; }

        /// <summary>
        /// The secret of the key vault the credential gives (its identifier without version);
        /// empty to pick one at connect time.
        /// </summary>
        public string AzureKeyVaultSecretIdentifier { get; set; }

        /// <summary>
        /// Whether the client ID, secret and vault address come from the user's own settings
        /// rather than from this credential.
        /// </summary>
        public bool AzureKeyVaultUseMyAccountSettings { get; set; }

        /// <summary>
        /// Whether the master password is asked each time instead of BitwardenPassword.
        /// </summary>
        public bool BitwardenAlwaysPromptForPassword { get; set; }

        public bool BitwardenAlwaysPromptWithList { get; set; }

        /// <summary>
        /// The server of a self-hosted vault; empty for the public service.
        /// </summary>
        public string BitwardenCustomUrl { get; set; }

        public string BitwardenEmail { get; set; }

        /// <summary>
        /// The item of the Bitwarden vault the credential gives; empty to pick one at connect
        /// time.
        /// </summary>
        public string BitwardenItemID { get; set; }

        public string BitwardenPassword { get; set; }

        /// <summary>
        /// Whether the entry may be used over an insecure channel; once a resolved credential
        /// forbids it, it stays forbidden.
        /// </summary>
        public bool CanUseInsecure { get; set; } = true;

        /// <summary>
        /// An identifier of the credential for the current run only; it is not saved.
        /// </summary>
        [XmlIgnore]
        public string Cid { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// The variant of the credential type; empty for most types.
        /// </summary>
        public string ConnectionSubType { get; set; }

        public CredentialResolverConnectionType CredentialType { get; set; }

        public bool DaldevelHubAlwaysPromptWithList { get; set; }

        /// <summary>
        /// The entry of the hub vault the credential gives; empty to pick one at connect time.
        /// </summary>
        public string DaldevelHubEntryID { get; set; }

        public string DaldevelHubMasterKey { get; set; }

        public string DaldevelHubServer { get; set; }

        public string DaldevelHubVaultID { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        /// <summary>
        /// What opening the credential entry does; Default takes the action set in the options.
        /// </summary>
        public CredentialEntryAction DefaultAction { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Whether the section holds no credential at all: no type chosen and no value kept.
        /// </summary>
        [XmlIgnore]
        public bool IsEmptyEmbeddedCredentials =>
            this.CredentialType == CredentialResolverConnectionType.None
            && string.IsNullOrEmpty(this.ConnectionSubType)
            && string.IsNullOrEmpty(this.UserName)
            && string.IsNullOrEmpty(this.Domain)
            && string.IsNullOrEmpty(this.Password);

        public string LastPassAccountName { get; set; }

        public bool LastPassAlwaysPromptForPassword { get; set; }

        /// <summary>
        /// The ID of the chosen site of the LastPass vault.
        /// </summary>
        public string LastPassID { get; set; }

        /// <summary>
        /// The name of the chosen LastPass account.
        /// </summary>
        public string LastPassName { get; set; }

        public string LastPassPassword { get; set; }

        /// <summary>
        /// A phrase that helps remember the password; shown beside it in exports.
        /// </summary>
        public string MnemonicPassword { get; set; }

        public string OnePasswordAccountId { get; set; }

        public bool OnePasswordAlwaysPromptForPassword { get; set; }

        /// <summary>
        /// The keychain file of a local 1Password vault.
        /// </summary>
        public string OnePasswordDatabase { get; set; }

        public string OnePasswordDatabasePassword { get; set; }

        public string OnePasswordName { get; set; }

        public string OnePasswordSecretKey { get; set; }

        public bool OnePasswordUseMyAccountSettings { get; set; }

        public string OnePasswordUsername { get; set; }

        public string OnePasswordUuid { get; set; }

        /// <summary>
        /// The field of the web account that holds the domain.
        /// </summary>
        public string OnePasswordWebDomainField { get; set; }

        /// <summary>
        /// The service domain of a hosted 1Password account (OnePasswordWebHostMode Hosted).
        /// </summary>
        public OnePasswordWebEndpoint OnePasswordWebEndpoint { get; set; }

        /// <summary>
        /// Whether the account is on the service's domains or on a server of its own.
        /// </summary>
        public OnePasswordWebHostMode OnePasswordWebHostMode { get; set; }

        /// <summary>
        /// Whether the items are read from a local keychain or from the online account.
        /// </summary>
        public OnePasswordModeType OnePasswordMode { get; set; }

        public string OnePasswordWebUrl { get; set; }

        /// <summary>
        /// The organization passphrase of a Passportal credential (asked each time when
        /// PassPortalPromptForOrganizationPassphrase).
        /// </summary>
        public string PassPortalPassphrase { get; set; }

        /// <summary>
        /// The password of the Passportal user (asked each time when PromptForPassword).
        /// </summary>
        public string PassPortalPassword { get; set; }

        /// <summary>
        /// The address of the Passportal server.
        /// </summary>
        public string PassPortalUrl { get; set; }

        /// <summary>
        /// The e-mail the Passportal user signs in with.
        /// </summary>
        public string PassPortalUserName { get; set; }

        public int PassPortalPasswordClientID { get; set; }

        public string PassPortalPasswordClientName { get; set; }

        public string PassPortalPasswordCredentialName { get; set; }

        public string PassPortalPasswordDescription { get; set; }

        public int PassPortalPasswordID { get; set; }

        public string PassPortalPasswordUserName { get; set; }

        public bool PassPortalPromptForOrganizationPassphrase { get; set; }

        public bool PassPortalPromptWithPasswordList { get; set; }

        /// <summary>
        /// The kind of one-time code of an OTP credential (OTPSecretKey).
        /// </summary>
        public OTPCodeSize OTPCodeSize { get; set; } = OTPCodeSize.Six;

        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        /// <summary>
        /// The base 32 secret key an OTP credential computes its codes from.
        /// </summary>
        public string OTPKey { get; set; }

        /// <summary>
        /// Seconds each code of an OTP credential is valid.
        /// </summary>
        public int OTPTimeStep { get; set; } = 30;

        public string Password { get; set; }

        /// <summary>
        /// The accounts of a password list credential.
        /// </summary>
        public PasswordListItem[] PasswordList { get; set; }

        /// <summary>
        /// The item of the password list that is always used; empty to pick one at connect time.
        /// </summary>
        public string PasswordListItemId { get; set; }

        public PasswordListSortPriority PasswordListSortPriority { get; set; }

        public string PasswordSafeDatabase { get; set; }

        public string PasswordSafeUuid { get; set; }

        public string PasswordstateAPIKey { get; set; }

        /// <summary>
        /// Which API of the Passwordstate server is called (V4_x needs PasswordstateAPIKey).
        /// </summary>
        public PasswordStateApiMode PasswordstateAPIMode { get; set; }

        public int PasswordstatePasswordID { get; set; }

        public int PasswordstatePasswordListID { get; set; }

        public string PasswordstateWebUrl { get; set; }

        public bool PasswordVaultManagerAlwaysPromptWithList { get; set; }

        public string PasswordVaultManagerUuid { get; set; }

        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        /// <summary>
        /// Whether the account is picked from the outside vault each time rather than kept.
        /// </summary>
        public bool PromptForCredential { get; set; }

        /// <summary>
        /// Whether the password of the outside vault is asked each time.
        /// </summary>
        public bool PromptForPassword { get; set; }

        public string SolroTiarkAccountID { get; set; }

        public SolroTiarkApiVersion SolroTiarkApiVersion { get; set; }

        public SolroTiarkAuthenticationMode SolroTiarkAuthenticationMode { get; set; }

        public SolroTiarkDomainField SolroTiarkDomainField { get; set; }

        public SolroTiarkDomainSearchMethod SolroTiarkDomainSearchMethod { get; set; }

        public string SolroTiarkAimApplicationId { get; set; }

        public string SolroTiarkAimFolder { get; set; }

        public string SolroTiarkAimObject { get; set; }

        public string SolroTiarkAimSafeApplicationId { get; set; }

        public string SolroTiarkAimSafeName { get; set; }

        public string SolroTiarkAimUrl { get; set; }

        public bool SolroTiarkAimUseMyAccountSettings { get; set; }

        public string SolroTiarkAimUsername { get; set; }

        public string SolroTiarkAimWebServiceUrl { get; set; }

        public bool SolroTiarkAlwaysPromptWithList { get; set; }

        public string SolroTiarkKeywords { get; set; }

        public string SolroTiarkPassword { get; set; }

        public string SolroTiarkSafeName { get; set; }

        public string SolroTiarkUrl { get; set; }

        public bool SolroTiarkUseMyAccountSettings { get; set; }

        public string SolroTiarkUsername { get; set; }

        public string SolroTiarkVirtualDirectoryName { get; set; }

        public string UserName { get; set; }

        public CredentialsConnection Clone()
        {
            var clone = (CredentialsConnection)this.MemberwiseClone();
            clone.PasswordList = this.PasswordList?.Select(item => item.Clone()).ToArray();
            return clone;
        }

        /// <summary>
        /// Keeps the connection string with its kinds of database and provider; null clears them.
        /// </summary>
        public void SetConnectionString(DataConnectionString connectionString)
        {
            this.ConnectionString = connectionString?.ConnectionString;
            this.DataSourceType = connectionString?.DataSourceType ?? default(ConnectionStringDataSourceType);
            this.DataProviderType = connectionString?.DataProviderType ?? default(ConnectionStringDataProviderType);
        }

        /// <summary>
        /// Keeps the private key settings; null clears them.
        /// </summary>
        public void SetPrivateKey(DataPrivateKey privateKey)
        {
            privateKey = privateKey ?? new DataPrivateKey();
            this.PrivateKeyConnectionID = privateKey.PrivateKeyConnectionID;
            this.PrivateKeyData = privateKey.PrivateKeyData;
            this.PrivateKeyFileName = privateKey.PrivateKeyFileName;
            this.PrivateKeyOverridePassword = privateKey.PrivateKeyOverridePassword;
            this.PrivateKeyOverrideUsername = privateKey.PrivateKeyOverrideUsername;
            this.PrivateKeyPassPhrase = privateKey.PrivateKeyPassPhrase;
            this.PrivateKeyPromptForPassPhrase = privateKey.PrivateKeyPromptForPassPhrase;
            this.PrivateKeyType = privateKey.PrivateKeyType;
        }

        public DataConnectionString ToConnectionString()
        {
            return new DataConnectionString(this.ConnectionString, this.DataSourceType, this.DataProviderType);
        }

        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyConnectionID = this.PrivateKeyConnectionID,
                PrivateKeyData = this.PrivateKeyData,
                PrivateKeyFileName = this.PrivateKeyFileName,
                PrivateKeyOverridePassword = this.PrivateKeyOverridePassword,
                PrivateKeyOverrideUsername = this.PrivateKeyOverrideUsername,
                PrivateKeyPassPhrase = this.PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = this.PrivateKeyPromptForPassPhrase,
                PrivateKeyType = this.PrivateKeyType
            };
        }
    }
}
