/*
 * Produces hardware warranty notifications from each entry's MetaInformation.Warranty date.
 * Expired status comes from the connection's IsExpiredWarranty flag. Expiring status is computed
 * here as a whole-day count compared with the NotificationExpiringWarrantyDays option. Refresh
 * walks the cached connections and then the private connections, skipping a null collection or a
 * null item, and tags the results Destination or Source. View selects the entry by its stored ID.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredWarrantyDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredWarrantyDescriptor()
            : base("ExpiredWarranty", null, null)
        {
        }

        /// <summary>
        /// Returns -1 when no warranty date is set. That value lies outside every expiring window
        /// and matches the NotificationInfo default for Days.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection == null || !connection.MetaInformation.Warranty.HasValue)
            {
                return -1;
            }

            // Days are rounded up: 0.3 days left gives 1, and a date 0.3 days past gives 0.
            return (int)Math.Ceiling((connection.MetaInformation.Warranty.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.MetaInformation.Warranty.HasValue)
            {
                return false;
            }

            // An option value below 1 disables expiring warranty notices.
            if (OptionService.Options.NotificationExpiringWarrantyDays < 1)
            {
                return false;
            }

            int days = GetExpirationDays(connection);
            // Example: with the option at 60, 45 days left raises a medium notice, and 61 days
            // left raises none.
            return (days > 0 && days <= OptionService.Options.NotificationExpiringWarrantyDays);
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> toReturn = new List<NotificationInfo>();

            // Each source collection is checked for null before it is walked, and each item is
            // checked again inside the loop.
            if (ConnectionService.ConnectionsCache != null)
            {
                foreach (Connection connection in ConnectionService.ConnectionsCache)
                {
                    if (connection != null)
                    {
                        NotificationInfo info = null;

                        // The expired flag wins, so an expired warranty never also produces an
                        // expiring notice.
                        if (connection.IsExpiredWarranty)
                        {
                            info = CreateNotificationInfo(MsgResources.NotiticationExpiredWarranty, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.SectionHardwareSmall);
                        }
                        else if (IsExpiring(connection))
                        {
                            info = CreateNotificationInfo(MsgResources.NotiticationExpiringWarranty, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageResources.SectionHardwareSmall);
                            info.Days = GetExpirationDays(connection);
                        }

                        if (info != null)
                        {
                            // The date shown is the warranty date for both the expired and the
                            // expiring case.
                            info.Date = connection.MetaInformation.Warranty;
                            info.ConnectionID = connection.ID.ToString();
                            info.SourceDestination = ConnectionDataSourceDestination.Destination;
                            info.SourceName = connection.NameFormatted;
                            toReturn.Add(info);
                        }
                    }
                }
            }

            // The private store gets the same null guards and classification, but the Source tag.
            if (PrivateConnectionService.Connections != null)
            {
                foreach (Connection connection in PrivateConnectionService.Connections)
                {
                    if (connection != null)
                    {
                        NotificationInfo info = null;

                        if (connection.IsExpiredWarranty)
                        {
                            info = CreateNotificationInfo(MsgResources.NotiticationExpiredWarranty, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.SectionHardwareSmall);
                        }
                        else if (IsExpiring(connection))
                        {
                            info = CreateNotificationInfo(MsgResources.NotiticationExpiringWarranty, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageResources.SectionHardwareSmall);
                            info.Days = GetExpirationDays(connection);
                        }

                        if (info != null)
                        {
                            info.Date = connection.MetaInformation.Warranty;
                            info.ConnectionID = connection.ID.ToString();
                            info.SourceDestination = ConnectionDataSourceDestination.Source;
                            info.SourceName = connection.NameFormatted;
                            toReturn.Add(info);
                        }
                    }
                }
            }

            return toReturn.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.SelectConnection(notification.ConnectionID);
            return true;
        }
    }
}
