using System;
using System.Net;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The answer to a read of a web file asked only if it changed since a date: its status
    /// (OK, NotModified, Forbidden...), bytes and date of change.
    /// </summary>
    public class ModifiedSinceResponse
    {
        /// <summary>
        /// The bytes read as UTF-8 text; null when none were read.
        /// </summary>
        public string Body => this.ByteArray == null ? null : Encoding.UTF8.GetString(this.ByteArray);

        public byte[] ByteArray { get; set; }

        public DateTime LastModified { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
