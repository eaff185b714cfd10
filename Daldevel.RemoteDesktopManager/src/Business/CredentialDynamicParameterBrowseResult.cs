namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the user picked when browsing a credential's outside vault for the item an entry
    /// uses: the value kept on the entry (CredentialDynamicValue, e.g. the item's ID) and the text
    /// shown for it (CredentialDynamicDescription, e.g. its name). Success is false when the
    /// browse was cancelled or found nothing.
    /// </summary>
    public class CredentialDynamicParameterBrowseResult
    {
        public CredentialDynamicParameterBrowseResult(bool success)
            : this(success, null, null)
        {
        }

        public CredentialDynamicParameterBrowseResult(bool success, string value, string description)
        {
            this.Success = success;
            this.Value = value;
            this.Description = description;
        }

        public string Description { get; }

        public bool Success { get; }

        public string Value { get; }
    }
}
