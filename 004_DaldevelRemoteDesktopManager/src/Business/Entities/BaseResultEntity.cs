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

        public string Message { get; set; }

        public SaveResult Result { get; set; }
    }
}
