using System.Collections.Generic;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client
{
    /// <summary>
    /// The client's user interface state: the main window, the navigation mode and the stack of
    /// modal windows.
    /// </summary>
    public static class UIManager
    {
        private static readonly Stack<Window> modalWindows = new Stack<Window>();

        private static ILinuxMainForm frmMain;

        private static ViewMode viewMode;

        /// <summary>
        /// The main window while it exists: a main window that is destroyed stops being it, so
        /// nothing refreshes a window that is gone.
        /// </summary>
        public static ILinuxMainForm FrmMain
        {
            get => frmMain;
            set
            {
                frmMain = value;
                UIService.FrmMain = value;
                if (value is Widget widget)
                {
                    widget.Destroyed += (sender, args) =>
                    {
                        if (ReferenceEquals(frmMain, value))
                        {
                            FrmMain = null;
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Setting the mode switches the main window's navigation to it. The core sees the
        /// personal vault as its Encryption mode.
        /// </summary>
        public static ViewMode ViewMode
        {
            get => viewMode;
            set
            {
                viewMode = value;
                UIService.ViewMode = value == ViewMode.PersonalVault ? ViewMode.Encryption : value;
                FrmMain?.RefreshView(false);
            }
        }

        /// <summary>
        /// The window that a new dialog belongs to: the last modal window opened, else the main
        /// window.
        /// </summary>
        public static Window GetCurrentModalWindow()
        {
            return modalWindows.Count > 0 ? modalWindows.Peek() : FrmMain as Window;
        }

        public static void RegisterModalWindow(Window window)
        {
            modalWindows.Push(window);
        }

        /// <summary>
        /// Tells the user that something entered is missing or wrong.
        /// </summary>
        public static void ShowValidationMessage(string message)
        {
            using (var dialog = new MessageDialog(GetCurrentModalWindow(), DialogFlags.Modal, MessageType.Warning, ButtonsType.Ok, false, "{0}", message))
            {
                dialog.Run();
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Tells the user about an error.
        /// </summary>
        public static void ShowErrorMessage(string message)
        {
            ShowMessage(MessageType.Error, message);
        }

        /// <summary>
        /// Tells the user about an error, in a window of that title over that parent (else the
        /// program's name over the current window).
        /// </summary>
        public static void ShowErrorMessage(string message, string title, Window parent)
        {
            ShowMessage(MessageType.Error, message, title, parent);
        }

        /// <summary>
        /// Tells the user that this edition does not offer what they asked for.
        /// </summary>
        public static void ShowFeatureNotSupported(string message)
        {
            ShowMessage(MessageType.Warning, message);
        }

        /// <summary>
        /// Shows the data source's offline cache (its file, size and whether entries are cached)
        /// and offers to clear it.
        /// </summary>
        public static void ShowDiagnoseMCDFOfflineCache(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource dataSource)
        {
            var text = string.Format(Daldevel.RemoteDesktopManager.Properties.UIResources.lblOfflineCacheXSizeYCachedZ, Daldevel.RemoteDesktopManager.Managers.OfflineManager.OfflineFileName(dataSource), Daldevel.RemoteDesktopManager.Managers.OfflineManager.OfflineFileSize(dataSource), Daldevel.RemoteDesktopManager.Managers.OfflineManager.HasEngine(dataSource));
            using (var dialog = new MessageDialog(GetCurrentModalWindow(), DialogFlags.Modal, MessageType.Info, ButtonsType.None, false, "{0}", text))
            {
                dialog.AddButton(Daldevel.RemoteDesktopManager.Properties.UIResources.lblClearCache, ResponseType.Apply);
                dialog.AddButton(Daldevel.RemoteDesktopManager.Properties.UIResources.lblOK, ResponseType.Ok);
                if (dialog.Run() == (int)ResponseType.Apply)
                {
                    Daldevel.RemoteDesktopManager.Managers.OfflineManager.ClearCache(dataSource, null);
                }

                dialog.Destroy();
            }
        }

        /// <summary>
        /// Tells the user something.
        /// </summary>
        public static void ShowMessage(string message)
        {
            ShowMessage(MessageType.Info, message);
        }

        /// <summary>
        /// The password generator. With canSelect it hands back the password the user accepts,
        /// null when they cancel; without, it only makes and copies passwords and gives null.
        /// The configuration (kind, length, characters) is where it starts; the default one when
        /// null.
        /// </summary>
        public static string ShowPasswordGenerator(bool canSelect = true, Daldevel.RemoteDesktopManager.Business.PasswordConfiguration configuration = null)
        {
            var window = new Client.Windows.PasswordGeneratorWindow(canSelect, configuration);
            try
            {
                var response = (ResponseType)window.Run();
                return canSelect && response == ResponseType.Ok ? window.Password : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        private static void ShowMessage(MessageType type, string message, string title = null, Window parent = null)
        {
            using (var dialog = new MessageDialog(parent ?? GetCurrentModalWindow(), DialogFlags.Modal, type, ButtonsType.Ok, false, "{0}", message))
            {
                dialog.Title = title ?? Daldevel.RemoteDesktopManager.Managers.ApplicationManager.ApplicationName;
                dialog.Run();
                dialog.Destroy();
            }
        }

        public static void UnregisterModalWindow()
        {
            if (modalWindows.Count > 0)
            {
                modalWindows.Pop();
            }
        }
    }
}
