using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The kinds of data source the program offers: one instance of every concrete data source
    /// class, which describes its kind (name, image, category) and is the model a new data
    /// source of that kind is made from.
    /// </summary>
    public static class DataSourceTypeManager
    {
        private static BaseConnectionDataSource[] dataSourceTypes;

        /// <summary>
        /// One data source of each kind, by type name.
        /// </summary>
        public static BaseConnectionDataSource[] DataSourceTypes => dataSourceTypes ?? (dataSourceTypes = TypeDiscovery.GetCreatableTypes(typeof(BaseConnectionDataSource))
            .Select(t => (BaseConnectionDataSource)Activator.CreateInstance(t))
            .OrderBy(d => d.TypeName, StringComparer.Ordinal)
            .ToArray());

        /// <summary>
        /// A new data source of the same kind as dataSourceType, with its own ID and the default
        /// settings of its kind (a free file name in the default folder, say); null for null.
        /// </summary>
        public static BaseConnectionDataSource CreateDataSource(BaseConnectionDataSource dataSourceType)
        {
            if (dataSourceType == null)
            {
                return null;
            }

            var dataSource = (BaseConnectionDataSource)Activator.CreateInstance(dataSourceType.GetType());
            if (dataSource.DefaultSettingsRequired)
            {
                dataSource.SetDefaultSettings();
            }

            return dataSource;
        }
    }
}
