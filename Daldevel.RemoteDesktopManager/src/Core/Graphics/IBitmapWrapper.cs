/*
 * Combines IImage with disposal and exposes the bitmap's integer height and width.
 */
using System;

namespace Core.Graphics
{
    public interface IBitmapWrapper : IImage, IDisposable
    {
        int Height { get; }
        int Width { get; }
    }
}
