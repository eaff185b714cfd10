using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A source of notifications (expired entries, credit cards, warranties, ...). The
    /// NotificationManager asks every descriptor for its current notifications (Refresh) and hands
    /// a notification back to the descriptor that raised it when the user opens it (View).
    /// </summary>
    public abstract class NotificationInfoDescriptor
    {
        /// <param name="id">Identifies the descriptor; stored in each notification it raises.</param>
        /// <param name="name">The shown name; the ID when null.</param>
        /// <param name="svgName">The descriptor's icon; null when it has none.</param>
        protected NotificationInfoDescriptor(string id, string name, string svgName)
        {
            this.ID = id;
            this.Name = name ?? id;
            this.SvgName = svgName;
        }

        public string ID { get; }

        public string Name { get; }

        public string SvgName { get; }

        /// <summary>
        /// The notifications that hold now; an empty array when there are none.
        /// </summary>
        public abstract NotificationInfo[] Refresh();

        /// <summary>
        /// Shows what the notification is about (selects its entry, opens its page, ...); true
        /// when it was handled.
        /// </summary>
        public virtual bool View(NotificationInfo notification)
        {
            return false;
        }

        /// <summary>
        /// A notification of this descriptor with its text, kind, level and icon.
        /// </summary>
        protected NotificationInfo CreateNotificationInfo(string text, NotificationInfoType notificationType, NotificationInfoLevel level, IImage smallImage)
        {
            return new NotificationInfo
            {
                DescriptorID = this.ID,
                Text = text,
                NotificationType = notificationType,
                Level = level,
                SmallImage = smallImage
            };
        }
    }
}
