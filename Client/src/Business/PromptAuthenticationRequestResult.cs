using Daldevel.RemoteDesktopManager.Services;
using Rebex.Net;

namespace Client.Business
{
    /// <summary>
    /// What the keyboard-interactive prompt gave: the questions with their answers, or Cancel.
    /// </summary>
    public class PromptAuthenticationRequestResult : IPromptAuthenticationRequestResult
    {
        public PromptAuthenticationRequestResult(bool cancel, SshAuthenticationRequestItemCollection items)
        {
            this.Cancel = cancel;
            this.Items = items;
        }

        public bool Cancel { get; }

        public SshAuthenticationRequestItemCollection Items { get; }
    }
}
