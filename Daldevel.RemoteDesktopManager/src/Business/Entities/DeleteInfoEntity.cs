namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The answer of a delete; a new one is neutral (Unknown: nothing was asked).
    /// </summary>
    public class DeleteInfoEntity : BaseResultEntity
    {
        public DeleteInfoEntity()
            : base(SaveResult.Unknown)
        {
        }

        public DeleteInfoEntity(SaveResult result)
            : base(result)
        {
        }
    }
}
