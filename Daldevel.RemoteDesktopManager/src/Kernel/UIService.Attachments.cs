using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public partial class UIService
    {
        /// <summary>
        /// Lets the user describe the attachment made from the file (isNew for a new one); OK once
        /// it is to be saved.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowAttachment(AttachmentItem attachmentItem, bool isNew, string fileName)
        {
            return Service.ShowAttachment(attachmentItem, isNew, fileName);
        }

        public static void ShowExpiredSubscriptionMessage()
        {
            Service.ShowErrorMessage(MsgResources.TheDataSourceSubscriptionHasExpired);
        }

        /// <summary>
        /// Lets the user pick files of the extensions (FilterConsts), one or several, or a folder
        /// with chooseFolder; the callback gets the paths, or null when the user cancels.
        /// </summary>
        public static void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> callback, bool chooseFolder)
        {
            callback(Service.ShowOpenPanel(filter, multiSelect, chooseFolder));
        }

        /// <summary>
        /// As ShowWaitProgress, then runs done (when given) once the action has ended.
        /// </summary>
        public static void ShowWaitProgress(string text, Action action, Action done)
        {
            ShowWaitProgress(text, action);
            done?.Invoke();
        }
    }
}
