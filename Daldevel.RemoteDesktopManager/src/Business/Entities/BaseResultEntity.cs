namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The answer of a save made on a data source or its server.
    /// </summary>
    public abstract class BaseResultEntity
    {
        protected BaseResultEntity(SaveResult result)
        {
            this.Result = result;
        }

        /// <summary>
        /// The server's reason when the call failed (its status text, e.g. "Not Found").
        /// </summary>
        public string ErrorMessage { get; set; }

        public string Message { get; set; }

        public SaveResult Result { get; set; }
    }
}
