using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A licence kept by a data source for its users.
    /// </summary>
    [Serializable]
    public class DataSourceLicense
    {
        public DataSourceLicense()
        {
            this.ID = Guid.NewGuid();
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Serial { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
