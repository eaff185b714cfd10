namespace Daldevel.Hub.Interoperability.Exceptions
{
    /// <summary>
    /// The hub refused the master key.
    /// </summary>
    public class InvalidMasterKeyHubException : HubException
    {
        public InvalidMasterKeyHubException(string detailedMessage)
            : base("Invalid master key.", detailedMessage)
        {
        }
    }
}
