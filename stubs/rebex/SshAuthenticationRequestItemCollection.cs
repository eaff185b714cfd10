// Stand-in for Rebex.Net's SSH keyboard-interactive questions (Rebex is not to be used here).
using System.Collections.Generic;

namespace Rebex.Net
{
    public class SshAuthenticationRequestItemCollection : List<SshAuthenticationRequestItem>
    {
    }
}
