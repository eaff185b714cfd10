/*
 * Builds expiry notifications for entries. Refresh scans the shared connection cache and then the
 * private connections, classifies each entry as expired or expiring, and skips the rest. Expired
 * entries get the high level, and expiring entries get the medium level plus a day count. Each
 * result carries the entry ID, formatted name and expiration date, and is tagged Destination for
 * the cache or Source for the private store. View uses the stored ID to select the entry.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredConnectionDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredConnectionDescriptor()
            : base("ExpiredConnection", null, null)
        { 
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> toReturn = new List<NotificationInfo>();

            foreach (Connection connection in ConnectionService.ConnectionsCache)
            {
                if (connection != null)
                {
                    NotificationInfo info = null;

                    // Expired takes priority: an entry counts as expired if either the status
                    // manager or the connection's own IsExpired flag says so, and only otherwise
                    // is the expiring check made.
                    if (ConnectionStatusManager.IsExpired(connection) || connection.IsExpired)
                    {
                        info = CreateNotificationInfo(MsgResources.NotiticationExpiredEntry, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageService.GetSmallImage(connection));
                    }
                    else if (ConnectionStatusManager.IsExpiring(connection))
                    {
                        info = CreateNotificationInfo(MsgResources.NotiticationExpiringEntry, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageService.GetSmallImage(connection));
                        // Days is set only for expiring entries; expired ones keep the -1 that the
                        // NotificationInfo constructor assigns.
                        info.Days = ConnectionStatusManager.GetExpirationDays(connection);
                    }

                    if (info != null)
                    {
                        // The date comes from MetaInformation.Expiration, the same field for both
                        // the expired and the expiring case.
                        info.Date = connection.MetaInformation.Expiration;
                        info.ConnectionID = connection.ID.ToString();
                        info.SourceDestination = ConnectionDataSourceDestination.Destination;
                        info.SourceName = connection.NameFormatted;
                        toReturn.Add(info);
                    }
                }
            }

            // The same classification runs on private connections; the Source tag lets consumers
            // tell these apart from cached ones.
            foreach (Connection connection in PrivateConnectionService.Connections)
            {
                NotificationInfo info = null;
                
                if (ConnectionStatusManager.IsExpired(connection) || connection.IsExpired)
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiredEntry, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageService.GetSmallImage(connection));
                }
                else if (ConnectionStatusManager.IsExpiring(connection))
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiringEntry, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageService.GetSmallImage(connection));
                    info.Days = ConnectionStatusManager.GetExpirationDays(connection);
                }

                if (info != null)
                {
                    info.Date = connection.MetaInformation.Expiration;
                    info.ConnectionID = connection.ID.ToString();
                    info.SourceDestination = ConnectionDataSourceDestination.Source;
                    info.SourceName = connection.NameFormatted;
                    toReturn.Add(info);
                }
            }

            return toReturn.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            // ConnectionID is the string form of connection.ID set in Refresh, so selection goes
            // back to the entry that raised the notice.
            ActionService.SelectConnection(notification.ConnectionID);
            return true;
        }
    }
}
