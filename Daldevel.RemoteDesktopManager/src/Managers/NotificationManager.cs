using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The notifications shown to the user. At first use it creates every public, concrete
    /// NotificationInfoDescriptor subclass of the core that has a parameterless constructor; a
    /// refresh asks each of them for its notifications.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly object SyncRoot = new object();

        private static NotificationInfoDescriptor[] descriptors;

        /// <summary>
        /// The registered notification descriptors, ordered by class name.
        /// </summary>
        public static NotificationInfoDescriptor[] Descriptors
        {
            get
            {
                EnsureLoaded();
                return (NotificationInfoDescriptor[])descriptors.Clone();
            }
        }

        /// <summary>
        /// The descriptor with this ID; null when there is none.
        /// </summary>
        public static NotificationInfoDescriptor Find(string descriptorID)
        {
            EnsureLoaded();
            return descriptors.FirstOrDefault(d => string.Equals(d.ID, descriptorID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The notifications of every descriptor, the most urgent first. A descriptor that fails is
        /// logged and left out, so the others are still shown.
        /// </summary>
        public static NotificationInfo[] Refresh()
        {
            var result = new List<NotificationInfo>();
            foreach (var descriptor in Descriptors)
            {
                try
                {
                    var notifications = descriptor.Refresh();
                    if (notifications != null)
                    {
                        result.AddRange(notifications.Where(n => n != null));
                    }
                }
                catch (Exception exception)
                {
                    LogManager.LogError(exception);
                }
            }

            return result.OrderByDescending(n => n.Level).ToArray();
        }

        /// <summary>
        /// Lists the notifications that hold now, if any, and views the one the user picks.
        /// </summary>
        public static void ShowNotifications()
        {
            var notifications = Refresh();
            if (notifications.Length > 0)
            {
                var index = Kernel.UIService.ShowSelectListItem(Properties.UIResources.lblNotifications, notifications.Select(n => n.Text).ToArray());
                if (index >= 0)
                {
                    View(notifications[index]);
                }
            }
        }

        /// <summary>
        /// Hands the notification to the descriptor that raised it; false when none is found or it
        /// did not handle it.
        /// </summary>
        public static bool View(NotificationInfo notification)
        {
            if (notification == null)
            {
                return false;
            }

            var descriptor = Find(notification.DescriptorID);
            return descriptor != null && descriptor.View(notification);
        }

        private static void EnsureLoaded()
        {
            if (descriptors != null)
            {
                return;
            }

            lock (SyncRoot)
            {
                if (descriptors != null)
                {
                    return;
                }

                descriptors = TypeDiscovery.CreateInstances<NotificationInfoDescriptor>();
            }
        }
    }
}
