namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The item of a password list the user picked, or a cancel.
    /// </summary>
    public class SelectPasswordListEntryResult
    {
        public SelectPasswordListEntryResult(bool canceled, PasswordListItem result)
        {
            this.Canceled = canceled;
            this.Result = result;
        }

        public bool Canceled { get; }

        public PasswordListItem Result { get; }
    }
}
