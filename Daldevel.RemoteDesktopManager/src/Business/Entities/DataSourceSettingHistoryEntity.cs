using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// One earlier version of the data source settings, with who changed them.
    /// </summary>
    public class DataSourceSettingHistoryEntity
    {
        public string Data { get; set; }

        public bool EventProcessed { get; set; }

        public int ID { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUserName { get; set; }
    }
}
