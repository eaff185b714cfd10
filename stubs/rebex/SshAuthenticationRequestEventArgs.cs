// Stand-in for Rebex.Net's SSH keyboard-interactive request (Rebex is not to be used here).
using System;

namespace Rebex.Net
{
    public class SshAuthenticationRequestEventArgs : EventArgs
    {
        public string Instructions { get; set; }

        /// <summary>
        /// The questions; the handler sets each one's Response.
        /// </summary>
        public SshAuthenticationRequestItemCollection Items { get; } = new SshAuthenticationRequestItemCollection();

        public string Name { get; set; }

        /// <summary>
        /// Set by the handler to give up the sign-in.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
