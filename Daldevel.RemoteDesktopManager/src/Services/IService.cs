namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Base of the services that the program registers at its start and the code reaches
    /// through the Kernel.
    /// </summary>
    public interface IService
    {
    }
}
