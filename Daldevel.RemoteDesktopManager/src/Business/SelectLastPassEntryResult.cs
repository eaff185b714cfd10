namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The LastPass site the user picked (its ID), or a cancel.
    /// </summary>
    public class SelectLastPassEntryResult
    {
        public SelectLastPassEntryResult(bool canceled, string uuId)
        {
            this.Canceled = canceled;
            this.UuId = uuId;
        }

        public bool Canceled { get; }

        public string UuId { get; }
    }
}
