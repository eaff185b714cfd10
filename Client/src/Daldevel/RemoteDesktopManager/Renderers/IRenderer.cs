using Daldevel.NativeSessions;

namespace Daldevel.RemoteDesktopManager.Renderers
{
    /// <summary>
    /// Draws the frame buffer of a remote session (4 bytes a pixel, B, G, R and an unused
    /// fourth, rows of width * 4 bytes) in a widget, and maps the widget's pointer positions to
    /// the remote desktop's.
    /// </summary>
    public interface IRenderer
    {
        /// <summary>
        /// The frame buffer drawn; null before Initialize.
        /// </summary>
        IMemoryBuffer MemoryBuffer { get; }

        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Draws the current picture over the area given (the widget's size).
        /// </summary>
        void Draw(Cairo.Context context, int areaWidth, int areaHeight);

        /// <summary>
        /// A picture of the remote desktop of at most the size given, its proportions kept.
        /// </summary>
        Gdk.Pixbuf GetThumbnail(int width, int height);

        /// <summary>
        /// Draws from the buffer from now on, a desktop of width by height pixels.
        /// </summary>
        void Initialize(IMemoryBuffer memoryBuffer, int width, int height);

        /// <summary>
        /// A rectangle of the buffer changed (remote desktop coordinates); it is drawn again on
        /// the UI thread. Any thread may call it.
        /// </summary>
        void RegionUpdated(Gdk.Rectangle region);

        /// <summary>
        /// The remote desktop position under a position of the widget.
        /// </summary>
        (int x, int y) ScaleInput(int x, int y);
    }
}
