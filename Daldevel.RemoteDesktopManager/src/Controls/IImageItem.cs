using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Controls
{
    /// <summary>
    /// Something shown in a list with its image and text.
    /// </summary>
    public interface IImageItem
    {
        string DisplayText { get; }

        IImage Image { get; }
    }
}
