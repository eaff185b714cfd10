/*
 * Service that creates a new IImage with no arguments.
 */
using Daldevel.RemoteDesktopManager.Services;

namespace Core.Graphics
{
    public interface IImageFactory : IService
    {
        IImage Create();
    }
}
