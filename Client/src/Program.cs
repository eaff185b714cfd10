/*
 * Runs the program: Start prepares GTK, loads the options, registers the services in the
 * ServiceLocator, loads the data sources and builds the main window. Main then shows the window
 * and the notifications and blocks in the GTK main loop until the application quits. Services are
 * registered before DataSourceService and MainWindow are used.
 */
using System;
using Client.Business;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The window is shown and the notifications queued before Application.Run, which only
            // returns when the main loop quits.
            Start().Show();
            NotificationManager.ShowNotifications();
            Gtk.Application.Run();
        }

        /// <summary>
        /// The program's start up to its main window: GTK, the options, the services and the data
        /// sources, then the main window, which checks the registration and loads the vault.
        /// </summary>
        public static MainWindow Start()
        {
            Gtk.Application.Init();
            // Called right after Init, on the thread that will run the main loop.
            ThreadManager.SetUIThread();

            // A cancelled sign-in or password prompt stops the action that asked for it, not the
            // program; any other error in a GTK callback still ends it.
            GLib.ExceptionManager.UnhandledException += args =>
            {
                if (!ErrorManager.IsException<UserCancelConnectionException>(args.ExceptionObject as Exception))
                {
                    // The error is written to standard error before the application is asked to
                    // exit.
                    Console.Error.WriteLine(args.ExceptionObject);
                    args.ExitApplication = true;
                }
            };

            // The option service is registered and loaded before LocalizationManager starts and
            // before the theme is read from OptionManager.Options.
            ServiceLocator.Register<IOptionService>(new DefaultOptionService());
            ServiceLocator.Get<IOptionService>().LoadOptions();
            LocalizationManager.Initialize();
            Gtk.Settings.Default.ApplicationPreferDarkTheme = OptionManager.Options.LinuxTheme == Daldevel.RemoteDesktopManager.LinuxUITheme.Dark;

            // One GtkUIService instance is registered under both IUIService and
            // IUserNotificationService.
            var ui = new GtkUIService();
            ServiceLocator.Register<IUIService>(ui);
            ServiceLocator.Register<IUserNotificationService>(ui);
            ServiceLocator.Register<IGroupConnectionService>(new DefaultGroupConnectionService());
            ServiceLocator.Register<IEncryptionService>(new DefaultEncryptionService());
            ServiceLocator.Register<IErrorService>(new DefaultErrorService());
            ServiceLocator.Register<IProfileService>(new DefaultProfileService());
            ServiceLocator.Register<IRepositoryService>(new DefaultRepositoryService());
            ServiceLocator.Register<IPingService>(new DefaultPingService());
            ServiceLocator.Register<IPortService>(new DefaultPortService());
            ServiceLocator.Register<IEmbeddedViewService>(new GtkEmbeddedViewService());
            ServiceLocator.Register<IHtmlExportService>(new DefaultHtmlExportService());
            ServiceLocator.Register<IDocumentTypeService>(new DefaultDocumentTypeService());
            ServiceLocator.Register<ILucidService>(new GtkLucidService());
            ServiceLocator.Register<ILocalLogService>(new DefaultLocalLogService());
            ServiceLocator.Register<ILocalizationService>(new DefaultLocalizationService());
            ServiceLocator.Register<IPasswordStrengthService>(new DefaultPasswordStrengthService());
            ServiceLocator.Register<IImageService>(new DefaultImageService());
            ServiceLocator.Register<IImportExportService>(new DefaultImportExportService());
            ServiceLocator.Register<INameIDService>(new DefaultNameIDService());
            ServiceLocator.Register<IPlayListService>(new DefaultPlayListService());
            ServiceLocator.Register<ILastPassService>(new DefaultLastPassService());
            // The connector factory is set before the data sources load and the window is built.
            ConnectionTypeManager.ConnectorFactory = new ConnectorFactory();

            DataSourceService.LoadDataSources();
            var window = new MainWindow();
            ActionManager.AddWindowActions(window);
            return window;
        }
    }
}
