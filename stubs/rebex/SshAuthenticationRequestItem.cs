// Stand-in for Rebex.Net's SSH keyboard-interactive question (Rebex is not to be used here).
namespace Rebex.Net
{
    public class SshAuthenticationRequestItem
    {
        public SshAuthenticationRequestItem(string prompt, bool isSecret)
        {
            this.Prompt = prompt;
            this.IsSecret = isSecret;
        }

        /// <summary>
        /// Whether the answer is hidden while typed (a password, a code).
        /// </summary>
        public bool IsSecret { get; }

        public string Prompt { get; }

        public string Response { get; set; }
    }
}
