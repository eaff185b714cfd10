using System;
using System.Net;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Checks the update feed for a newer version of the program. The feed is a text file whose
    /// first line is the newest version.
    /// </summary>
    public static class UpdateService
    {
        /// <summary>
        /// Runs the check in the background. A newer version is offered unless it is the one the
        /// user chose to skip; a silent check reports nothing else, a manual one also says when
        /// the program is up to date or the feed can't be read.
        /// </summary>
        public static Task CheckForUpdateAsync(bool silent, bool isStartup)
        {
            return Task.Run(() =>
            {
                Version latest;
                try
                {
                    using (var client = new WebClient())
                    {
                        var feed = client.DownloadString(ApplicationManager.Descriptor.UpdateFeedUrl);
                        latest = Version.Parse(feed.Split('\n')[0].Trim());
                    }
                }
                catch (Exception ex) when (ex is WebException || ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    LogManager.LogSilentError(ex);
                    if (!silent)
                    {
                        ThreadManager.Invoke(() => UIService.ShowErrorMessage(MsgResources.UnableToCheckForUpdate), true);
                    }

                    return;
                }

                if (latest > ApplicationManager.Version && !(isStartup && latest.ToString() == OptionManager.Options.CheckForUpdateVersionToSkip))
                {
                    ThreadManager.Invoke(() => UIService.ShowUpdateAvailable(latest, ApplicationManager.Descriptor.ChangeHistoryUpdateUrl), true);
                }
                else if (!silent)
                {
                    ThreadManager.Invoke(() => UIService.ShowMessage(MsgResources.YouHaveTheLatestVersion), true);
                }
            });
        }
    }
}
