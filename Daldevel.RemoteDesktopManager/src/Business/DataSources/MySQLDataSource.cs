/*
 * Supplies MySQL variants of the generic database handbook and log sub-data-sources. The handbook
 * one only inherits, while the log one reports every listed log feature as supported and reaches
 * its owning connection source through its parent.
 */
using System.Security;
using System.Windows.Forms;
using System.Data.Common;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class MySQLHandbookSubDataSource : DatabaseHandbookSubDataSource
    {
        public MySQLHandbookSubDataSource() : base()
        {
        }

    }

    public class MySQLLogSubDataSource : DatabaseLogSubDataSource
    {
        /// <summary>
        /// The "as" cast gives null when Parent is not a MySQLConnectionDataSource.
        /// </summary>
        protected MySQLConnectionDataSource DataSource => this.Parent as MySQLConnectionDataSource;

        public MySQLLogSubDataSource() : base()
        {
        }

        public override bool IsSupported => true;

        /// <summary>
        /// Each optional log capability below returns true, so callers checking these flags can
        /// offer all of them for MySQL.
        /// </summary>
        public override bool IsAdministrationLogSupported => true;
        public override bool IsSessionRecordingSupported => true;
        public override bool IsTicketNumberSupported => true;
        public override bool IsVersionHistorySupported => true;
        public override bool IsVersionHistoryDeleteSupported => true;
    }
    
}
