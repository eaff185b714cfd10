using Daldevel.RemoteDesktopManager.Services;

namespace Core.Graphics
{
    /// <summary>
    /// Services that build IBitmapWrapper instances. Each result is IDisposable, so the caller owns
    /// it and must dispose it.
    /// </summary>
    public interface IBitmapWrapperFactory : IService
    {
        /// <summary>
        /// Create a <see cref="IBitmapWrapper"/> based on the file specified
        /// </summary>
        /// <param name="path">The path of the file</param>
        IBitmapWrapper Create(string path);

        /// <summary>
        /// Create a <see cref="IBitmapWrapper"/> based on the byte array
        /// </summary>
        IBitmapWrapper Create(byte[] bytes, int size);
    }
}
