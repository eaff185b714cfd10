namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes one credential type (the CredentialType of a credential entry's Credentials
    /// section): its name, icon and category in the credential picker, the resolver that finds
    /// its values at connect time, its custom clipboard actions and its rows in an HTML export.
    /// CredentialTypeManager holds one of each.
    /// </summary>
    public abstract class CredentialResolverConnectionTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor, ITypeDescriptor
    {
        protected CredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType connectionType, string svgName)
            : base(name, connectionType, null, null, svgName)
        {
            this.ConnectionType = connectionType;
        }

        /// <summary>
        /// The group the type is listed under in the credential picker.
        /// </summary>
        public virtual CredentialCategory Category => CredentialCategory.Common;

        public CredentialResolverConnectionType ConnectionType { get; }

        /// <summary>
        /// Whether the values of a credential of this type may be copied to another entry.
        /// </summary>
        public bool SupportCopyCredentials { get; protected set; } = true;

        /// <summary>
        /// The type followed by its sub-type; the type None gives "CredNone".
        /// </summary>
        public override string TypeID
        {
            get
            {
                if (this.ConnectionType == CredentialResolverConnectionType.None)
                {
                    return "Cred" + this.ConnectionType;
                }

                return this.ConnectionType + (this.SubType ?? string.Empty);
            }
        }

        /// <summary>
        /// Lets the user pick, in the credential's outside vault, the item an entry uses; types
        /// that cannot browse give a result without success.
        /// </summary>
        /// <summary>
        /// The credential type a descriptor's TypeValue stands for; null is None (the plain
        /// user name and password).
        /// </summary>
        public static CredentialResolverConnectionType ToCredentialResolverConnectionType(object connectionTypeValue)
        {
            if (connectionTypeValue == null)
            {
                return CredentialResolverConnectionType.None;
            }

            return (CredentialResolverConnectionType)connectionTypeValue;
        }

        public virtual CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            return new CredentialDynamicParameterBrowseResult(false);
        }

        /// <summary>
        /// The resolver that finds the values of a credential of this type; null for a type
        /// whose values cannot be resolved here.
        /// </summary>
        public virtual CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return null;
        }

        /// <summary>
        /// Runs the custom clipboard action at index; nothing by default.
        /// </summary>
        public virtual void ExecuteCustomClipboard(Connection connection, int index)
        {
        }

        /// <summary>
        /// The type's own rows of an HTML export of a credential entry; empty by default.
        /// </summary>
        public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            return string.Empty;
        }

        /// <summary>
        /// The icon of the custom clipboard action at index; null when there is none.
        /// </summary>
        public virtual string GetCustomClipboardSvgName(Connection connection, int index)
        {
            return null;
        }

        /// <summary>
        /// The menu text of the custom clipboard action at index; null when there is none, which
        /// ends the list of actions.
        /// </summary>
        public virtual string GetCustomClipboardText(Connection connection, int index)
        {
            return null;
        }

        /// <summary>
        /// Whether an entry linked to this credential may choose an item of the outside vault
        /// (a dynamic value) instead of the one kept in the credential.
        /// </summary>
        public virtual bool SupportCredentialDynamicValue(Connection connection)
        {
            return false;
        }
    }
}
