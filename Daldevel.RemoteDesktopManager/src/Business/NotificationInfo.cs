/*
 * Holds one notification row as filled in by the descriptors' Refresh methods: the entry
 * reference, the level, type and image, the text, the date and the day count.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationInfo
    {
        public NotificationInfo()
        {
            // -1 means no day count; the expiry descriptors overwrite it only for expiring items.
            this.Days = -1;
        }

        public string ConnectionID { get; set; }

        public DateTime? Date { get; set; }

        public int Days { get; set; }
        
        public String DescriptorID { get; set; }

        public String Details { get; set; }

        /// <summary>
        /// Computed on each read by looking up ConnectionID through ConnectionService, so it
        /// reflects the entry's current group. An entry that cannot be found gives an empty string.
        /// </summary>
        public String Group
        {
            get
            {
                Connection connection = ConnectionService.FindConnection(this.ConnectionID);

                if (connection != null)
                {
                    return connection.Group;
                }

                return String.Empty;
            }
        }

        public NotificationInfoLevel Level { get; set; }

        public NotificationInfoType NotificationType { get; set; }

        /// <summary>
        /// Localized text computed from the enum on each read, so it follows the current Level
        /// value.
        /// </summary>
        public String LevelText
        {
            get { return LocalizationService.GetEnumText(Level); }
        }

        public String NotificationTypeText
        {
            get { return LocalizationService.GetEnumText(NotificationType); }
        }

        public IImage SmallImage { get; set; }

        public ConnectionDataSourceDestination SourceDestination { get; set; }

        public String SourceName { get; set; }

        public String Text { get; set; }
        
        public String TodoID { get; set; }
    }
}
