namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A tab that holds the embedded view of an opened entry.
    /// </summary>
    public interface IFormConnectionContainer : IForm
    {
        IBaseEmbeddedView EmbeddedView { get; }
    }
}
