using System;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Runs work on the UI thread, the thread that started the program's main loop.
    /// </summary>
    public static class ThreadManager
    {
        private static readonly ManualResetEventSlim noWait = new ManualResetEventSlim(true);

        private static readonly AsyncLocal<object> waitOfThread = new AsyncLocal<object>();

        private static Thread uiThread;

        private static object wait;

        public static bool IsUIThread => uiThread == null || Thread.CurrentThread == uiThread;

        /// <summary>
        /// Marks the calling thread as the UI thread; the program calls it at its start.
        /// </summary>
        public static void SetUIThread()
        {
            uiThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Runs the action on the UI thread: at once when called there, else queued to the main
        /// loop, waiting for it unless it is asynchronous (and first for the end of a wait of the
        /// UI thread that the calling thread is not part of, see StartWait). An error is logged
        /// when it is to be ignored, else handed back to the caller.
        /// </summary>
        public static void Invoke(Action action, bool async = false, bool ignoreErrors = false)
        {
            Action run = () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex) when (ignoreErrors || async)
                {
                    LogManager.LogError(ex);
                }
            };

            if (IsUIThread)
            {
                run();
                return;
            }

            if (wait != null && waitOfThread.Value != wait)
            {
                noWait.Wait();
            }

            if (async)
            {
                Gtk.Application.Invoke((sender, args) => run());
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Gtk.Application.Invoke((sender, args) =>
                {
                    try
                    {
                        run();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Starts a worker that runs the action while the UI thread waits for it. Until EndWait,
        /// work sent to the UI thread by other threads waits; the worker's, and that of the
        /// threads it starts, is done.
        /// </summary>
        public static Thread StartWait(Action action)
        {
            var marker = wait = new object();
            noWait.Reset();
            var worker = new Thread(() =>
            {
                waitOfThread.Value = marker;
                action();
            }) { IsBackground = true, Name = "WaitProgress" };
            worker.Start();
            return worker;
        }

        /// <summary>
        /// Ends the wait that StartWait began: the work that other threads held back goes on.
        /// </summary>
        public static void EndWait()
        {
            wait = null;
            noWait.Set();
        }

        /// <summary>
        /// Runs the function on the UI thread as Invoke does and gives its result (the default of
        /// T when it ran asynchronously or its error was ignored).
        /// </summary>
        public static T InvokeAndReturn<T>(Func<T> function, bool async = false, bool ignoreErrors = false)
        {
            var result = default(T);
            Invoke(() => result = function(), async, ignoreErrors);
            return result;
        }

        /// <summary>
        /// Runs the action on the UI thread after the delay (milliseconds), without waiting for
        /// it; an error is logged.
        /// </summary>
        public static void Push(Action action, int delay)
        {
            System.Threading.Tasks.Task.Delay(Math.Max(0, delay)).ContinueWith(t => Invoke(action, true, true));
        }
    }
}
