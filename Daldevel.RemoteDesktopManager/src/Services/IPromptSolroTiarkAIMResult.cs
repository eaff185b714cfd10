namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Outcome of a SolroTiark AIM prompt.
    /// </summary>
    public interface IPromptSolroTiarkAIMResult
    {
        bool Canceled { get; }

        string Result { get; }
    }
}
