namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether the current user may do something, and why not.
    /// </summary>
    public class SecurityResult
    {
        public SecurityResult(bool result, string message = null)
        {
            this.Result = result;
            this.Message = message;
        }

        public string Message { get; }

        public bool Result { get; }
    }
}
