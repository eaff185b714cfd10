using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Option
    {
        /// <summary>
        /// The data sources; they are kept in their own file (see DataSourceService), not in the
        /// options file.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<BaseConnectionDataSource> DataSourceList => DataSourceService.DataSourceList;

        /// <summary>
        /// The same data sources as an array, the first being the one whose lock settings
        /// (LockManager) hold for the program.
        /// </summary>
        [XmlIgnore]
        public BaseConnectionDataSource[] DataSources => DataSourceService.DataSources;
    }
}
