using Gdk;

namespace Core.Graphics
{
    /// <summary>
    /// An image that the UI can draw.
    /// </summary>
    public interface IImage
    {
        Pixbuf ToPixbuf();
    }
}
