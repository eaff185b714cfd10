using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source whose entries are kept as a file on a WebDAV server. This program reaches no
    /// such service, so this kind of data source is never opened nor made; it is named so that the
    /// XML shape of an exported list of data sources (DataSourceExporter) stays the one other
    /// installations write.
    /// </summary>
    [Serializable]
    public abstract class WebDavConnectionDataSource : BaseConnectionDataSource
    {
    }
}
