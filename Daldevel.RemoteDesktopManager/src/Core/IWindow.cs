namespace Core
{
    /// <summary>
    /// A window of the user interface as the core names it, e.g. the one a dialog belongs to.
    /// </summary>
    public interface IWindow
    {
    }
}
