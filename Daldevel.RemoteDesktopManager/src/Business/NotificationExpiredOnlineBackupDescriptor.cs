/*
 * Reports a single high-level notification while online backup is supported and its subscription
 * has expired. View opens the backup subscription instead of selecting an entry.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredOnlineBackupDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredOnlineBackupDescriptor()
            : base("ExpiredOnlineBackup", null, null)
        {
        }

        public override NotificationInfo[] Refresh()
        {
            if (BackupService.IsSupported && BackupService.IsExpired)
            {
                return new NotificationInfo[] { CreateNotificationInfo(MsgResources.NotiticationExpiredOnlineBackup, NotificationInfoType.AddOn, NotificationInfoLevel.High, ImageResources.RibbonRDMOBackupSmall) };
            }

            // Returns an empty array, not null, when nothing applies, so callers can merge results
            // without a null check.
            return new NotificationInfo[] { };
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.ViewBackupSubscription();
            return true;
        }
    }
}
