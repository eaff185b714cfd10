namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A save's result with no other data.
    /// </summary>
    public class SaveInfoEntity : BaseResultEntity
    {
        /// <summary>
        /// For the answers read from JSON.
        /// </summary>
        private SaveInfoEntity()
            : base(SaveResult.Unknown)
        {
        }

        public SaveInfoEntity(SaveResult result)
            : base(result)
        {
        }

        public SaveInfoEntity(SaveResult result, string message)
            : base(result)
        {
            this.Message = message;
        }
    }
}
