using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// What the data sources file holds: the data sources, each as its own kind, and which one
    /// is current.
    /// </summary>
    [Serializable]
    public class DataSourceConfiguration
    {
        public Guid CurrentDataSourceID { get; set; }

        public List<BaseConnectionDataSource> DataSources { get; set; } = new List<BaseConnectionDataSource>();
    }
}
