namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The item of a local 1Password keychain the user picked (its ID), or a cancel.
    /// </summary>
    public class SelectOnePasswordEntryResult
    {
        public SelectOnePasswordEntryResult(bool canceled, string uuId)
        {
            this.Canceled = canceled;
            this.UuId = uuId;
        }

        public bool Canceled { get; }

        public string UuId { get; }
    }
}
