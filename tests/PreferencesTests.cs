using System;
using System.IO;
using System.Runtime.InteropServices;
using Client.Helpers;
using System.Linq;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests that change the settings folder (XDG_CONFIG_HOME) or drive GTK windows; they run
    /// alone, after the others.
    /// </summary>
    [CollectionDefinition(nameof(SettingsCollection), DisableParallelization = true)]
    public class SettingsCollection
    {
    }

    /// <summary>
    /// The preferences window: settings changed on its pages and saved with OK are kept in the
    /// options file.
    /// </summary>
    [Collection(nameof(SettingsCollection))]
    public class PreferencesTests
    {
        [Fact]
        public void SettingsChangedOnEachPageAndSavedAreReadBackAfterANewLoad()
        {
            var settings = TestSettings.Create("<Connections />");
            try
            {
                Application.Init();
                OptionManager.LoadOptions();
                Assert.True(OptionManager.Options.CheckForUpdateAtStartup);
                Assert.Equal(LinuxUITheme.Light, OptionManager.Options.LinuxTheme);

                var window = new PreferencesWindow();
                try
                {
                    Check(window, "Check for updates at startup").Active = false;
                    Check(window, "Focus the opened session's tab when its entry is selected").Active = true;
                    Check(window, "Disable drag and drop").Active = true;
                    Choose(window, "cbShortcutOverlay", EnumHelper.GetLocalizedName(ShortcutOverlayMode.Hide));
                    Choose(window, "cbTheme", EnumHelper.GetLocalizedName(LinuxUITheme.Dark));
                    Choose(window, "cbCopyMode", EnumHelper.GetLocalizedName(TerminalCopyMode.PlainText));
                    Choose(window, "cbScreenDisplay", EnumHelper.GetLocalizedName(VNCSelectDisplayMode.AskForSelection));
                    Choose(window, "cbCodecLevel", EnumHelper.GetLocalizedName(FreeRDPCodecLevel.MEDIUM));
                    Choose(window, "cbDebugLevel", EnumHelper.GetLocalizedName(DebugLevel.Verbose));

                    StartTests.FindAll<Button>(window).Single(b => b.Label == UIResources.lblOK).Click();
                }
                finally
                {
                    window.Destroy();
                }

                // A new load reads the options file again, as the next start does.
                OptionManager.LoadOptions();
                var options = OptionManager.Options;
                Assert.False(options.CheckForUpdateAtStartup);
                Assert.True(options.AutoFocusTabOnItemSelect);
                Assert.True(options.DisableDragAndDrop);
                Assert.Equal(ShortcutOverlayMode.Hide, options.ShortcutOverlayMode);
                Assert.Equal(LinuxUITheme.Dark, options.LinuxTheme);
                Assert.Equal(TerminalCopyMode.PlainText, options.TerminalCopyMode);
                Assert.Equal(VNCSelectDisplayMode.AskForSelection, options.DefaultVNCSelectDisplayMode);
                Assert.Equal(FreeRDPCodecLevel.MEDIUM, options.FreeRDPCodecLevel);
                Assert.Equal(DebugLevel.Verbose, options.DebugLevel);
            }
            finally
            {
                OptionManager.LoadOptions();
                Directory.Delete(settings, true);
            }
        }

        [DllImport("libgtk-3.so.0")]
        private static extern IntPtr gtk_buildable_get_name(IntPtr buildable);

        private static CheckButton Check(Widget window, string label)
        {
            return StartTests.FindAll<CheckButton>(window).Single(c => c.Label == label);
        }

        /// <summary>
        /// Makes active the row of the combo (found by its name in the layout) that shows the
        /// text.
        /// </summary>
        private static void Choose(Widget window, string comboName, string text)
        {
            var combo = StartTests.FindAll<ComboBox>(window).Single(c => Marshal.PtrToStringAnsi(gtk_buildable_get_name(c.Handle)) == comboName);
            combo.Model.Foreach((model, path, iter) =>
            {
                if ((string)model.GetValue(iter, 0) == text)
                {
                    combo.SetActiveIter(iter);
                    return true;
                }

                return false;
            });
            Assert.True(combo.GetActiveIter(out var active) && (string)combo.Model.GetValue(active, 0) == text, comboName + ": " + text);
        }
    }
}
