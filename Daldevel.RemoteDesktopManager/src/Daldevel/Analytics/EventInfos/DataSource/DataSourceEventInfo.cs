namespace Daldevel.Analytics.EventInfos.DataSource
{
    /// <summary>
    /// The usage figures of a data source for the program's usage statistics: its kind and how
    /// many entries it holds.
    /// </summary>
    public class DataSourceEventInfo
    {
        public DataSourceEventInfo(string dataSourceType, int numberOfConnections)
        {
            this.DataSourceType = dataSourceType;
            this.NumberOfConnections = numberOfConnections;
        }

        public string DataSourceType { get; }

        public int NumberOfConnections { get; }
    }
}
