using System;
using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.DataSources
{
    /// <summary>
    /// The settings of one data source, as the data sources window edits them: each kind of data
    /// source has its view, made over the top-level box of its layout. Save copies what the view
    /// shows onto the data source, or tells the user what is missing and returns false.
    /// </summary>
    public abstract class BaseDataSourceView : Box, ISettingPage
    {
        /// <summary>
        /// The view of each kind of data source (the data source, read-only).
        /// </summary>
        private static readonly Dictionary<Type, Func<BaseConnectionDataSource, bool, BaseDataSourceView>> views = new Dictionary<Type, Func<BaseConnectionDataSource, bool, BaseDataSourceView>>
        {
            { typeof(XmlConnectionDataSource), (dataSource, isReadOnly) => new XmlConnectionView(dataSource, isReadOnly) },
            { typeof(SQLiteConnectionDataSource), (dataSource, isReadOnly) => new SQLiteConnectionView(dataSource, isReadOnly) },
            { typeof(MySQLConnectionDataSource), (dataSource, isReadOnly) => new MySQLConnectionView(dataSource, isReadOnly) },
            { typeof(SQLServerConnectionDataSource), (dataSource, isReadOnly) => new SQLServerConnectionView(dataSource, isReadOnly) },
            { typeof(RDMOConnectionDataSource), (dataSource, isReadOnly) => new RDMOConnectionView(dataSource, isReadOnly) },
            { typeof(FtpConnectionDataSource), (dataSource, isReadOnly) => new FtpConnectionView(dataSource, isReadOnly) },
            { typeof(SFTPConnectionDataSource), (dataSource, isReadOnly) => new FtpConnectionView(dataSource, isReadOnly) },
            { typeof(DaldevelOnlineDriveConnectionDataSource), (dataSource, isReadOnly) => new DaldevelOnlineDriveConnectionView(dataSource, isReadOnly) }
        };

        protected BaseDataSourceView(IntPtr raw) : base(raw)
        {
        }

        /// <summary>
        /// The kinds of data source that have a view, so that the user can set them up.
        /// </summary>
        public static BaseConnectionDataSource[] SupportedDataSourceTypes => DataSourceTypeManager.DataSourceTypes.Where(IsSupported).ToArray();

        /// <summary>
        /// The view of the data source's kind; null for a kind that has none.
        /// </summary>
        public static BaseDataSourceView Create(BaseConnectionDataSource dataSource, bool isReadOnly)
        {
            return dataSource != null && views.TryGetValue(dataSource.GetType(), out var create) ? create(dataSource, isReadOnly) : null;
        }

        public static bool IsSupported(BaseConnectionDataSource dataSource)
        {
            return dataSource != null && views.ContainsKey(dataSource.GetType());
        }

        public abstract bool Save();
    }
}
