using System;
using Client;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Checks that the main window may open.
    /// </summary>
    public static class MainFormManager
    {
        /// <summary>
        /// Asks an unregistered user to register. Past the free registration period, a user who
        /// does not register can't use the program, which then ends.
        /// </summary>
        public static void CheckRegistration()
        {
            if (RegistrationManager.IsRegisteredFree)
            {
                return;
            }

            var window = new RegistrationFreeOptionWindow();
            ResponseType response;
            try
            {
                response = (ResponseType)window.Run();
            }
            finally
            {
                window.Destroy();
            }

            OptionManager.SaveOptions();
            if (response != ResponseType.Ok && RegistrationManager.FreeRegistrationDaysLeft <= 0)
            {
                UIService.ShowErrorMessage(MsgResources.YouNeedToRegister);
                Environment.Exit(1);
            }
        }
    }
}
