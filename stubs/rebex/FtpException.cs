// Stand-in for Rebex.Net's FTP error (Rebex FTP is not to be used here): what FluentFTP reported.
using System;

namespace Rebex.Net
{
    public class FtpException : Exception
    {
        public FtpException(string message)
            : base(message)
        {
        }

        public FtpException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
