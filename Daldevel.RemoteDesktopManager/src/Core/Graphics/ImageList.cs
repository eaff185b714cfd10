using System;

namespace Core.Graphics
{
    /// <summary>
    /// Images found by their index (see IImageService.GetImageIndex).
    /// </summary>
    public class ImageList
    {
        private readonly Func<int, IImage> getImage;

        public ImageList(Func<int, IImage> getImage)
        {
            this.getImage = getImage;
        }

        public IImage this[int index] => this.getImage(index);
    }
}
