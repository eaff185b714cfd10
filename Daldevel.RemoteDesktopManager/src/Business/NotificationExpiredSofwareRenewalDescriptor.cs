/*
 * Produces software renewal notifications from each entry's DataEntry.SoftwareExpiration date. The
 * expired case relies on the connection's own IsExpiredSoftwareRenewal flag. The expiring case
 * compares GetExpirationDays with the user-set NotificationExpiringSoftwareRenewalDays window.
 * Refresh applies both checks to the cached connections, then the private ones, and tags them
 * Destination or Source. View selects the entry by its stored ID.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredSofwareRenewalDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredSofwareRenewalDescriptor()
            : base("ExpiredSofwareRenewal", null, null)
        {
        }

        /// <summary>
        /// Returns -1 when there is no date, the same value NotificationInfo uses as its default
        /// for Days, and a value that falls outside any expiring window.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection == null || !connection.DataEntry.SoftwareExpiration.HasValue)
            {
                return -1;
            }

            // Rounded up: 10.2 days left gives 11, and a date that passed less than a day ago
            // gives 0.
            return (int)Math.Ceiling((connection.DataEntry.SoftwareExpiration.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.DataEntry.SoftwareExpiration.HasValue)
            {
                return false;
            }

            // A window below 1 switches the expiring notice off without computing any days.
            if (OptionService.Options.NotificationExpiringSoftwareRenewalDays < 1)
            {
                return false;
            }

            int days = GetExpirationDays(connection);
            // Example: with the option at 30, 30 days left is expiring, while 31 is not, and 0 is
            // not either.
            return (days > 0 && days <= OptionService.Options.NotificationExpiringSoftwareRenewalDays);
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> toReturn = new List<NotificationInfo>();

            foreach (Connection connection in ConnectionService.ConnectionsCache)
            {
                NotificationInfo info = null;

                // The expired check comes first, so an entry flagged expired never also gets an
                // expiring notice.
                if (connection.IsExpiredSoftwareRenewal)
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiredRenewal, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.DataEntrySerialSmall);
                }
                else if (IsExpiring(connection))
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiringSoftware, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageResources.DataEntrySerialSmall);
                    // Days is filled only on expiring notices; expired ones keep -1.
                    info.Days = GetExpirationDays(connection);
                }

                if (info != null)
                {
                    // The notification date is the renewal date itself, not the entry's general
                    // expiration.
                    info.Date = connection.DataEntry.SoftwareExpiration;
                    info.ConnectionID = connection.ID.ToString();
                    info.SourceDestination = ConnectionDataSourceDestination.Destination;
                    info.SourceName = connection.NameFormatted;
                    toReturn.Add(info);
                }
            }

            // Private connections go through the same two checks, with the Source tag.
            foreach (Connection connection in PrivateConnectionService.Connections)
            {
                NotificationInfo info = null;

                if (connection.IsExpiredSoftwareRenewal)
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiredRenewal, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.DataEntrySerialSmall);
                }
                else if (IsExpiring(connection))
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiringSoftware, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageResources.DataEntrySerialSmall);
                    info.Days = GetExpirationDays(connection);
                }

                if (info != null)
                {
                    info.Date = connection.DataEntry.SoftwareExpiration;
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
            ActionService.SelectConnection(notification.ConnectionID);
            return true;
        }
    }
}
