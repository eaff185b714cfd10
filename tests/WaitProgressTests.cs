/*
 * Runs a worker behind the busy window while a second thread asks the UI thread for work, and
 * checks that the UI thread serves only the worker until it finishes and that the message the
 * worker shows is not covered by the busy window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Client.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Work that the UI thread runs on a worker behind the busy window (a data source's migration).
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class WaitProgressTests
    {
        [Fact]
        public void TheWaitServesItsWorkerAloneAndItsMessageStaysOnTop()
        {
            Application.Init();
            ThreadManager.SetUIThread();
            var done = new List<string>();
            var watcherStarts = new ManualResetEventSlim();
            new Thread(() =>
            {
                watcherStarts.Wait();
                ThreadManager.Invoke(() => done.Add("watcher"));
            }).Start();
            var busyOverMessage = true;
            GLib.Timeout.Add(600, () =>
            {
                // The visible undecorated window is the busy window; it must be gone while the
                // message dialog is up.
                busyOverMessage = Window.ListToplevels().Any(w => w.Visible && !w.Decorated);
                Window.ListToplevels().OfType<MessageDialog>().Single(d => d.Visible).Respond(ResponseType.Ok);
                return false;
            });

            new GtkUIService().ShowWaitProgress("Migrating", () =>
            {
                watcherStarts.Set();
                ThreadManager.Invoke(() => new GtkUIService().ShowMessage("Migrated"));
                done.Add("worker");
            });
            // The loop keeps running so the watcher's queued call can finish after the worker.
            TestSettings.RunLoop(TimeSpan.FromMilliseconds(200));

            Assert.False(busyOverMessage);
            Assert.Equal(new[] { "worker", "watcher" }, done);
        }
    }
}
