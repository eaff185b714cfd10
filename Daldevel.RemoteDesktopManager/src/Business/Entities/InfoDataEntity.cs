namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The answer of a call that returns data: the data, with the call's result.
    /// </summary>
    public class InfoDataEntity<T> : BaseResultEntity
    {
        public InfoDataEntity()
            : base(SaveResult.Unknown)
        {
        }

        public InfoDataEntity(SaveResult result, T data)
            : base(result)
        {
            this.Data = data;
        }

        public T Data { get; set; }
    }
}
