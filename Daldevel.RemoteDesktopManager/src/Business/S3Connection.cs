using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of an S3 entry: the account's access key and its secret.
    /// </summary>
    [Serializable]
    public class S3Connection
    {
        public string AccessKeyId { get; set; }

        public string SecretAccessKeyID { get; set; }

        public S3Connection Clone()
        {
            return (S3Connection)this.MemberwiseClone();
        }
    }
}
