/*
 * Raises notifications for credit-card entries whose expiration date has passed or falls within 90
 * days. GetExpirationDays turns the card date into a whole-day count, and IsExpired and IsExpiring
 * are thresholds on that count. Refresh applies them to the cached connections and then the
 * private connections, and tags each result Destination or Source. The helpers are public and
 * static, so they can be called without an instance.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredCreditCardDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredCreditCardDescriptor()
            : base("ExpiredCreditCard", null, null)
        {
        }

        /// <summary>
        /// Returns null for anything that is not a data entry holding a dated credit card.
        /// Otherwise it returns the days from now until the expiration date, rounded up.
        /// </summary>
        public static int? GetExpirationDays(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry)
            {
                return null;
            }

            // Find with an empty sub type checks that the data entry actually includes the credit
            // card kind, not just a stored date.
            if (connection.DataEntry.Find(DataEntryConnectionType.CreditCard, String.Empty) == null)
            {
                return null;
            }

            if (!connection.DataEntry.CreditCardExpirationDate.HasValue)
            {
                return null;
            }

            // Ceiling rounds partial days up: 2.1 days left gives 3, and 1.5 days past gives -1.
            // Anything from the expiration moment up to just under a day after it gives 0.
            return (int)Math.Ceiling((connection.DataEntry.CreditCardExpirationDate.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpired(Connection connection)
        {
            if (connection == null || !connection.DataEntry.CreditCardExpirationDate.HasValue)
            {
                return false;
            }

            int? days = GetExpirationDays(connection);
            if (!days.HasValue)
            {
                return false;
            }

            // Only a negative count is expired. A count of 0, covering the first day after the
            // date, is neither expired nor expiring, so it produces no notification.
            return (days < 0);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.DataEntry.CreditCardExpirationDate.HasValue)
            {
                return false;
            }

            int? days = GetExpirationDays(connection);
            if (!days.HasValue)
            {
                return false;
            }

            // Expiring covers 1 through 90 inclusive, a fixed window rather than an option.
            // Example: 90 days left raises a notice and 91 does not.
            return (days > 0 && days <= 90); 
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> toReturn = new List<NotificationInfo>();

            foreach (Connection connection in ConnectionService.ConnectionsCache)
            {
                NotificationInfo info = null;

                if (IsExpired(connection))
                {
                    // Unlike the other expiry descriptors, no Date is set here, so it stays null
                    // on credit card notifications.
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(connection))
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageResources.DataEntryCreditCardSmall);
                    // IsExpiring returning true implies the count has a value, so the default of
                    // GetValueOrDefault is not reached here.
                    info.Days = GetExpirationDays(connection).GetValueOrDefault();
                }

                if (info != null)
                {
                    info.ConnectionID = connection.ID.ToString();
                    info.SourceDestination = ConnectionDataSourceDestination.Destination;
                    info.SourceName = connection.NameFormatted;
                    toReturn.Add(info);
                }
            }

            // Private connections go through the same checks and are tagged Source.
            foreach (Connection connection in PrivateConnectionService.Connections)
            {
                NotificationInfo info = null;

                if (IsExpired(connection))
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(connection))
                {
                    info = CreateNotificationInfo(MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.AddOn, NotificationInfoLevel.Medium, ImageResources.DataEntryCreditCardSmall);
                    info.Days = GetExpirationDays(connection).GetValueOrDefault();
                }

                if (info != null)
                {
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
