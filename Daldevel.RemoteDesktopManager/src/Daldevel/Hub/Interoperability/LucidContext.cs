using System;
using Daldevel.Hub.Interoperability.Entities.Authentication;

namespace Daldevel.Hub.Interoperability
{
    /// <summary>
    /// The signed-in account that a hub is reached with: its tokens, and the sign-in service
    /// (authority and client) that renews them.
    /// </summary>
    public class LucidContext
    {
        public LucidContext(string clientID, LucidTokens tokens, string authority)
        {
            this.ClientID = clientID;
            this.Tokens = tokens ?? new LucidTokens();
            this.Authority = authority;
        }

        /// <summary>
        /// Raised when the tokens were renewed.
        /// </summary>
        public event EventHandler<LucidTokens> OnUpdateLucidTokens;

        public string Authority { get; }

        public string ClientID { get; }

        public LucidTokens Tokens { get; private set; }

        /// <summary>
        /// Takes renewed tokens and tells the listeners.
        /// </summary>
        public void UpdateTokens(LucidTokens tokens)
        {
            this.Tokens = tokens ?? new LucidTokens();
            this.OnUpdateLucidTokens?.Invoke(this, this.Tokens);
        }
    }
}
