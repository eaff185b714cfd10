namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Credentials as they were resolved for an entry: user name, domain and password, with what
    /// the credential source lets the user do with them and, for SSH keys, the private key.
    /// A new instance has no values (type NONE); the rights flags allow everything until a
    /// credential source says otherwise.
    /// </summary>
    public class CredentialInfo
    {
        public string AssociatedEmail { get; set; }

        public bool CanUseInsecure { get; set; } = true;

        public bool CanUsePassword { get; set; } = true;

        public bool CanViewPassword { get; set; } = true;

        public string Description { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        /// <summary>
        /// A PrivateKeyType value kept as an int.
        /// </summary>
        public int PrivateKeyType { get; set; }

        public string UPN { get; set; }

        public string UserName { get; set; }
    }
}
