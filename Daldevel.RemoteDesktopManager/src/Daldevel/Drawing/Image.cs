using Core.Graphics;
using Gdk;

namespace Daldevel.Drawing
{
    /// <summary>
    /// A bitmap, held as a GDK pixbuf; it converts to and from one.
    /// </summary>
    public class Image : IImage
    {
        private readonly Pixbuf pixbuf;

        /// <summary>
        /// A blank (fully transparent) image of the given size.
        /// </summary>
        public Image(int width, int height)
        {
            this.pixbuf = new Pixbuf(Colorspace.Rgb, true, 8, width, height);
            this.pixbuf.Fill(0);
        }

        public Image(Pixbuf pixbuf)
        {
            this.pixbuf = pixbuf;
        }

        public static implicit operator Pixbuf(Image image)
        {
            return image?.pixbuf;
        }

        public static explicit operator Image(Pixbuf pixbuf)
        {
            return pixbuf == null ? null : new Image(pixbuf);
        }

        public Pixbuf ToPixbuf()
        {
            return this.pixbuf;
        }
    }
}
