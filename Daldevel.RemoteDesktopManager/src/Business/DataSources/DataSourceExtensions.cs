using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public static class DataSourceExtensions
    {
        /// <summary>
        /// Saves the data source's own settings (its definition) in the list of data sources: a
        /// copy taken for editing is copied back onto the listed data source of its ID.
        /// </summary>
        public static void SaveConnection(this BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            var listed = DataSourceService.FindDataSource(dataSource.ID);
            if (listed == null)
            {
                DataSourceService.AddDataSource(dataSource);
                return;
            }

            if (!ReferenceEquals(listed, dataSource))
            {
                dataSource.Assign(listed);
            }

            DataSourceService.SaveDataSources();
        }
    }
}
