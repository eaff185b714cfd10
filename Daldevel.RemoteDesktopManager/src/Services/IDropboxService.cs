/*
 * Declares a service exposing read-only ApiKey and AppSecret values and a path helper, plus two
 * result shapes that each carry a Secret and Token pair.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDropBoxService : IService
    {
        string ApiKey { get; }

        string AppSecret { get; }

        string FixupPath(string path);
    }

    /// <summary>
    /// Unlike IDropBoxLoginResult, this shape carries BadToken in place of Canceled.
    /// </summary>
    public interface IDropBoxUserLogin
    {
        bool BadToken { get; }

        string Secret { get; }

        string Token { get; }
    }

    public interface IDropBoxLoginResult
    {
        bool Canceled { get; }

        string Secret { get; }

        string Token { get; }
    }
}
