using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The expiration status of entries. An entry expires on its own expiration date
    /// (MetaInformation.Expiration); a sub-entry without one follows the entry it belongs to.
    /// </summary>
    public static class ConnectionStatusManager
    {
        /// <summary>
        /// Whole days until the entry expires, rounded up (2.1 days left gives 3, half a day past
        /// gives 0); -1 when it has no expiration date.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            var expiration = GetExpirationDate(connection);
            if (!expiration.HasValue)
            {
                return -1;
            }

            return (int)Math.Ceiling((expiration.Value - DateTime.Now).TotalDays);
        }

        /// <summary>
        /// The date the entry expires: its own, or for a sub-entry without one, its parent's; null
        /// when there is none.
        /// </summary>
        public static DateTime? GetExpirationDate(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.MetaInformation?.Expiration ?? connection.Parent?.MetaInformation?.Expiration;
        }

        /// <summary>
        /// Whether the entry's expiration date (see GetExpirationDate) has passed.
        /// </summary>
        public static bool IsExpired(Connection connection)
        {
            var expiration = GetExpirationDate(connection);
            return expiration.HasValue && expiration.Value < DateTime.Now;
        }

        /// <summary>
        /// Whether the entry expires within the days the options warn before
        /// (NotificationExpiringDays, 1 day or more; none below 1). An expired entry is not
        /// expiring.
        /// </summary>
        public static bool IsExpiring(Connection connection)
        {
            if (!GetExpirationDate(connection).HasValue || OptionService.Options.NotificationExpiringDays < 1)
            {
                return false;
            }

            int days = GetExpirationDays(connection);
            return days > 0 && days <= OptionService.Options.NotificationExpiringDays;
        }
    }
}
