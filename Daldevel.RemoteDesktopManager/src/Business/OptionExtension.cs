using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings kept with the options that are not choices of the user: the tokens by which
    /// LastPass knows this device as trusted, one per LastPass account.
    /// </summary>
    [Serializable]
    public class OptionExtension
    {
        public LastPassTrustDeviceToken[] LastPassTrustDeviceTokens { get; set; } = new LastPassTrustDeviceToken[0];

        /// <summary>
        /// The last comments given when opening an entry (ConnectionLogOpenConnectionCommentWindow).
        /// </summary>
        public Extensions.MruList LastOpenPromptMru { get; set; } = new Extensions.MruList();

        /// <summary>
        /// Keeps the account's token, replacing the one it had.
        /// </summary>
        public void AddLastPassTrustDeviceToken(string username, string token)
        {
            var tokens = (this.LastPassTrustDeviceTokens ?? new LastPassTrustDeviceToken[0])
                .Where(t => t != null && !string.Equals(t.UserName, username, StringComparison.OrdinalIgnoreCase))
                .ToList();
            tokens.Add(new LastPassTrustDeviceToken { UserName = username, Token = token });
            this.LastPassTrustDeviceTokens = tokens.ToArray();
        }

        /// <summary>
        /// The account's token (account names compared without case); null when it has none.
        /// </summary>
        public string GetLastPassTwoFactorTrustToken(string username)
        {
            return this.LastPassTrustDeviceTokens?
                .FirstOrDefault(t => t != null && string.Equals(t.UserName, username, StringComparison.OrdinalIgnoreCase))?
                .Token;
        }
    }
}
