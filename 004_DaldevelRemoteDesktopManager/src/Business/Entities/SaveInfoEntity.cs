namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A save's result with no other data.
    /// </summary>
    public class SaveInfoEntity : BaseResultEntity
    {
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
