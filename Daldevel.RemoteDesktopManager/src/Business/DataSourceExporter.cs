/*
 * Wraps a bindable list of connection data sources so that it can be written to and read from XML.
 * The serializer does not see the list itself. The DataSources array property exposes it instead,
 * copying the list out when writing and refilling it when reading.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business
{
    [XmlSerializerAssembly("Services.XmlSerializers")]
    [Serializable]
    public class DataSourceExporter
    {
        private readonly SortableBindingList<BaseConnectionDataSource> dataSourceList = new SortableBindingList<BaseConnectionDataSource>();

        [XmlIgnore]
        public SortableBindingList<BaseConnectionDataSource> DataSourceList => dataSourceList;

        /// <summary>
        /// Every concrete data source type that may appear in the array must be listed here so the
        /// XML serializer can write and read that subtype. An instance of an unlisted type makes
        /// serialization fail.
        /// </summary>
        [XmlArrayItem(typeof(MySQLConnectionDataSource))]
        [XmlArrayItem(typeof(SQLServerConnectionDataSource))]
        [XmlArrayItem(typeof(SQLiteConnectionDataSource))]
        [XmlArrayItem(typeof(XmlConnectionDataSource))]
        [XmlArrayItem(typeof(RDMOConnectionDataSource))]
        [XmlArrayItem(typeof(RDMSConnectionDataSource))]
        [XmlArrayItem(typeof(S3ConnectionDataSource))]
        [XmlArrayItem(typeof(WebConnectionDataSource))]
        [XmlArrayItem(typeof(FtpConnectionDataSource))]
        [XmlArrayItem(typeof(SFTPConnectionDataSource))]
        [XmlArrayItem(typeof(DropBoxConnectionDataSource))]
        [XmlArrayItem(typeof(DaldevelOnlineDriveConnectionDataSource))]
        [XmlArrayItem(typeof(WebDavConnectionDataSource))]
        [XmlArrayItem(typeof(GoogleDriveConnectionDataSource))]
        public BaseConnectionDataSource[] DataSources
        {
            get
            {
                List<BaseConnectionDataSource> connections = new List<BaseConnectionDataSource>(DataSourceList);
                return connections.ToArray();
            }
            set
            {
                // The setter replaces the contents rather than appending, so deserializing into an
                // existing instance leaves only the incoming items.
                dataSourceList.Clear();
                foreach (var item in value)
                {
                    dataSourceList.Add(item);
                }
            }
        }
    }
}
