using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Client;
using Client.Windows;
using Gtk;

namespace Tests
{
    /// <summary>
    /// Runs the program's start against a fresh settings folder.
    /// </summary>
    internal static class TestSettings
    {
        /// <summary>
        /// A new settings folder (XDG_CONFIG_HOME) whose local data source holds the given file.
        /// </summary>
        public static string Create(string connectionsXml)
        {
            var root = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "Daldevel", "RemoteDesktopManager");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Connections.xml"), connectionsXml);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            return root;
        }

        /// <summary>
        /// Starts the program as its Main does, choosing "Register later" in the registration
        /// window that an unregistered program shows.
        /// </summary>
        public static MainWindow StartBehindRegistration()
        {
            Application.Init();
            GLib.Timeout.Add(100, () =>
            {
                var registration = Window.ListToplevels().OfType<RegistrationFreeOptionWindow>().FirstOrDefault(w => w.Visible);
                if (registration == null)
                {
                    return true;
                }

                StartTests.FindAll<RadioButton>(registration).Single(b => b.Label == "Register later").Active = true;
                StartTests.FindAll<Button>(registration).Single(b => b.Label == "OK").Click();
                return false;
            });
            return Program.Start();
        }

        /// <summary>
        /// Lets the main loop run for a while, as the program does between user actions.
        /// </summary>
        public static void RunLoop(TimeSpan duration)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < duration)
            {
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }

                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
