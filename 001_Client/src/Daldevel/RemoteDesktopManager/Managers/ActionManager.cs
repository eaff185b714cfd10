using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UIManager = Client.UIManager;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's actions on the program and its entries.
    /// </summary>
    public static class ActionManager
    {
        /// <summary>
        /// Closes the opened entry's tab.
        /// </summary>
        public static void CloseConnection(Connection connection)
        {
            EmbeddedViewManager.Close(connection);
        }

        /// <summary>
        /// Opens the online service's page where an account is made.
        /// </summary>
        public static void CreateRDMOAccount()
        {
            TrackingManager.OpenUrl(OptionManager.Options.RDMOUrl, TrackingManager.CampaignRegistration);
        }

        /// <summary>
        /// Deletes the selected entries, or the folder and what it holds, once the user agrees.
        /// </summary>
        public static void DeleteConnections(IConnectionSource source)
        {
            var connections = source.IsGroupSelected ? source.CurrentConnectionsWithGroups : source.CurrentConnections;
            if (connections.Length == 0)
            {
                return;
            }

            var message = connections.Length == 1
                ? string.Format(MsgResources.AreYouSureYouWantToDeleteX, connections[0].Name)
                : string.Format(MsgResources.AreYouSureYouWantToDeleteXEntries, connections.Length);
            if (UIService.ShowYesNoQuestionMessage(message) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            foreach (var connection in connections.Where(c => c.DataSourceID == ConnectionService.DataSource.ID || c.DataSourceID == Guid.Empty))
            {
                ConnectionService.DataSource.DeleteConnection(connection);
            }

            RefreshConnections();
        }

        /// <summary>
        /// Saves the options and ends the program; false when it keeps running.
        /// </summary>
        public static bool QuitApplication()
        {
            OptionManager.SaveOptions();
            Application.Quit();
            return true;
        }

        public static void RefreshConnections()
        {
            UIManager.FrmMain?.RefreshView(true);
        }

        /// <summary>
        /// Moves a folder: the folder's entry and every entry under it take the new path.
        /// </summary>
        public static void RenameGroup(string existingName, string newName, Guid repositoryId)
        {
            var dataSource = ConnectionService.DataSource;
            foreach (var connection in ConnectionService.Connections)
            {
                var group = connection.GroupMain;
                if (string.Equals(group, existingName, StringComparison.OrdinalIgnoreCase))
                {
                    connection.Group = newName;
                    if (connection.ConnectionType == ConnectionType.Container)
                    {
                        connection.Name = newName.Substring(newName.LastIndexOf('\\') + 1);
                    }
                }
                else if (group.StartsWith(existingName + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    connection.Group = newName + group.Substring(existingName.Length);
                }
                else
                {
                    continue;
                }

                ConnectionService.SaveConnection(dataSource, connection, null, ConnectionDataSourceDestination.MainDataSource, true);
            }

            ConnectionService.RefreshConnections();
        }

        public static void ShowAbout()
        {
            using (var about = new AboutDialog { ProgramName = ApplicationManager.ApplicationName, Version = ApplicationManager.Version.ToString(), TransientFor = UIManager.GetCurrentModalWindow() })
            {
                about.Run();
                about.Hide();
            }
        }
    }
}
