// Stand-in for Rebex.Net's listing (Rebex FTP is not to be used here).
using System.Collections.Generic;

namespace Rebex.Net
{
    public class FtpItemCollection : List<FtpItem>
    {
    }
}
