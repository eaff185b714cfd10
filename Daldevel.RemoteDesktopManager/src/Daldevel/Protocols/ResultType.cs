namespace Daldevel.Protocols
{
    /// <summary>
    /// What a completed command of a transfer client did.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// A listing (of a folder, or of the one file asked for): GetList gives its items.
        /// </summary>
        Get,

        Put,

        CreateDirectory,

        DeleteFile,
    }
}
