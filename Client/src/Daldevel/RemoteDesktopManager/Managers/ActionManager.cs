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
        /// Closes the opened entry's tab, ending its session.
        /// </summary>
        public static void CloseConnection(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            EmbeddedViewManager.Close(connection);
            UIManager.FrmMain?.SetControlStates();
        }

        /// <summary>
        /// Opens the entry through the connector its type's descriptor makes for the mode (in a
        /// tab of the main window for the sessions this program shows itself). An entry already
        /// opened in a tab is brought to the front instead, unless the options allow a second
        /// session. The user is told when the entry can't be opened.
        /// </summary>
        public static void OpenConnection(Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (connection == null)
            {
                return;
            }

            if (OpenedConnectionManager.IsOpenedEmbedded(connection) && !OptionManager.Options.AllowMultipleConnectionPerSession)
            {
                ConnectionManager.FocusConnection(connection);
                return;
            }

            var descriptor = ConnectionTypeService.GetDescriptor(connection);
            var connectorDescriptor = ConnectionTypeManager.FindConnector(connection);
            var typeName = descriptor?.Name ?? connection.ConnectionType.ToString();
            if (descriptor == null || connectorDescriptor == null || !descriptor.CanOpen(connection))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.EntriesOfTypeXCannotBeOpened, typeName));
                return;
            }

            var connector = connectorDescriptor.CreateConnector(connection, openConnectionMode);
            if (connector == null)
            {
                // Only where the same entry opened embedded has a connector.
                UIService.ShowErrorMessage(openConnectionMode != OpenConnectionMode.Embedded && connectorDescriptor.CreateConnector(connection, OpenConnectionMode.Embedded) != null
                    ? string.Format(MsgResources.TheEntryXCanOnlyBeOpenedEmbedded, connection.Name)
                    : string.Format(MsgResources.EntriesOfTypeXCannotBeOpened, typeName));
                return;
            }

            if (connector is Client.Business.Connectors.EmbeddedSessionConnector sessionConnector)
            {
                sessionConnector.OpenConnectionMode = openConnectionMode;
            }

            // The entry's VPN opens first, then its credentials are resolved (from a credential
            // entry, its parent, a password list, ...) into the working copy that is opened.
            var opening = ConnectionService.BeginOpenConnection(connection, openConnectionMode);
            if (opening == null)
            {
                return;
            }

            var opened = opening.Connection;
            Business.Connectors.Results.ConnectionResult result = null;
            try
            {
                result = connector.Connect(opened);
                if (result != null)
                {
                    connectorDescriptor.AfterConnect(opened);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                OpenedConnectionManager.Remove(opened);
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, ex.Message));
            }

            ConnectionService.EndOpenConnection(opening, result);

            UIManager.FrmMain?.SetControlStates();
        }

        /// <summary>
        /// Opens the entry embedded and shows its session over the whole screen; leaving full
        /// screen puts it back in its tab.
        /// </summary>
        public static void OpenConnectionFullscreen(Connection connection)
        {
            OpenConnection(connection, OpenConnectionMode.Embedded);
            EmbeddedViewManager.SessionViews.LastOrDefault(view => view.Connection.ID == connection?.ID)?.ShowFullscreen();
        }

        /// <summary>
        /// New session: the user picks the session type, then fills its settings. When one
        /// session is selected, the user first chooses between a sub-entry of it and an entry of
        /// its own.
        /// </summary>
        public static void AddConnection(IConnectionSource source)
        {
            AddItem(source, ItemTypeEnum.Session, null);
        }

        /// <summary>
        /// New credential entry of the credential type the user picks.
        /// </summary>
        public static void AddCredential(IConnectionSource source)
        {
            AddItem(source, ItemTypeEnum.CredentialEntry, null);
        }

        /// <summary>
        /// New data entry of the data entry type the user picks.
        /// </summary>
        public static void AddDataEntry(IConnectionSource source)
        {
            AddItem(source, ItemTypeEnum.DataEntry, null);
        }

        /// <summary>
        /// New entry of any kind: the user picks among the types of sessions, folders, data
        /// entries and credentials, then fills its settings.
        /// </summary>
        public static void AddEntry(IConnectionSource source)
        {
            IConnectionTypeDescriptor descriptor;
            var picker = new Client.Windows.AddConnectionWindow(new[] { ItemTypeEnum.Session, ItemTypeEnum.Group, ItemTypeEnum.DataEntry, ItemTypeEnum.CredentialEntry }, true);
            try
            {
                if (picker.Run() != (int)ResponseType.Accept)
                {
                    return;
                }

                descriptor = picker.SelectedDescriptor;
            }
            finally
            {
                picker.Destroy();
            }

            var kind = ConnectionEditorManager.GetItemType(ConnectionEditorManager.CreateConnection(descriptor, null).ConnectionType);
            AddItem(source, kind, descriptor);
        }

        /// <summary>
        /// New folder of the kind the user picks, inside the selected folder.
        /// </summary>
        public static void AddGroup(IConnectionSource source)
        {
            AddItem(source, ItemTypeEnum.Group, null);
        }

        /// <summary>
        /// A copy of the selected entry (with copies of its sub-entries), saved as a new entry
        /// once the user accepts its settings.
        /// </summary>
        public static void CloneConnection(IConnectionSource source)
        {
            var connection = source?.CurrentConnection;
            if (connection == null)
            {
                return;
            }

            var copy = connection.Clone(true, true);
            NewIdentity(copy);
            var window = ConnectionEditorManager.GetEditor(copy, ConnectionEditorManager.GetDescriptor(connection), true);
            try
            {
                if (window.Run() != (int)ResponseType.Accept)
                {
                    return;
                }
            }
            finally
            {
                window.Destroy();
            }

            if (ConnectionEditorManager.Save(copy, null))
            {
                RefreshConnections();
            }
        }

        /// <summary>
        /// Edits the selected entry, or the selected folder, in its settings window; the tree
        /// reloads once it is saved.
        /// </summary>
        public static void EditConnection(IConnectionSource source)
        {
            var connection = source == null ? null : source.IsGroupSelected ? source.CurrentGroupConnection : source.CurrentConnection;
            if (connection == null)
            {
                return;
            }

            if (ConnectionEditorManager.Edit(connection))
            {
                RefreshConnections();
            }
        }

        /// <summary>
        /// Edits the user's personal credentials (kept in the options) in the settings of their
        /// credential type.
        /// </summary>
        public static void EditMyPersonalCredentials()
        {
            var entry = TemplateService.CreateMyPersonalCredentials(true);
            var window = ConnectionEditorManager.GetEditor(entry, CredentialTypeManager.Find(entry.Credentials.CredentialType, entry.Credentials.ConnectionSubType), false, false, true);
            try
            {
                if (window.Run() != (int)ResponseType.Accept)
                {
                    return;
                }
            }
            finally
            {
                window.Destroy();
            }

            OptionManager.Options.MyPersonalCredentials = entry.Credentials;
            OptionManager.SaveOptions();
        }

        /// <summary>
        /// Picks the type of the new item (unless given), then makes the entry in the selected
        /// folder and saves it once its settings are accepted. A new session may become a
        /// sub-entry of the selected session.
        /// </summary>
        private static void AddItem(IConnectionSource source, ItemTypeEnum kind, IConnectionTypeDescriptor descriptor)
        {
            var group = source?.CurrentGroup ?? source?.CurrentConnection?.GroupMain ?? string.Empty;
            Connection parent = null;
            var selected = source?.CurrentConnection;
            if (kind == ItemTypeEnum.Session && source != null && !source.IsGroupSelected && !source.IsConnectionRootSelected && selected != null
                && ConnectionEditorManager.GetItemType(selected.ConnectionType) == ItemTypeEnum.Session)
            {
                var choice = new Client.Windows.AddEntryAsChildWindow(selected);
                try
                {
                    var response = (ResponseType)choice.Run();
                    if (response == ResponseType.Accept)
                    {
                        parent = selected;
                    }
                    else if (response != ResponseType.Reject)
                    {
                        return;
                    }
                }
                finally
                {
                    choice.Destroy();
                }
            }

            if (descriptor == null)
            {
                var picker = new Client.Windows.Select.TypeDescriptorSelectionWindow(kind);
                try
                {
                    if (picker.Run() != (int)ResponseType.Ok)
                    {
                        return;
                    }

                    descriptor = picker.SelectedDescriptor;
                }
                finally
                {
                    picker.Destroy();
                }
            }

            if (ConnectionEditorManager.AddNew(descriptor, group, parent) != null)
            {
                RefreshConnections();
            }
        }

        private static void NewIdentity(Connection connection)
        {
            connection.ID = Guid.NewGuid();
            foreach (var child in connection.Children)
            {
                child.Parent = connection;
                NewIdentity(child);
            }
        }

        /// <summary>
        /// Opens the online service's page where an account is made.
        /// </summary>
        public static void CreateRDMOAccount()
        {
            Kernel.ActionService.CreateRDMOAccount();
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
                // A sub-entry is kept inside its parent: it leaves the parent, which is saved.
                if (connection.IsChild && connection.Parent.Children.RemoveAll(c => c.ID == connection.ID) > 0)
                {
                    ConnectionEditorManager.Save(connection.Parent, null);
                }
                else
                {
                    ConnectionService.DataSource.DeleteConnection(connection);
                }
            }

            RefreshConnections();
        }

        /// <summary>
        /// Saves the options and ends the program; false when it keeps running.
        /// </summary>
        public static bool QuitApplication()
        {
            // With ConfirmExit the user may choose to stay.
            if (OptionManager.Options.ConfirmExit && !UIService.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToQuit, true, System.Windows.Forms.MessageBoxIcon.Question))
            {
                return false;
            }

            OptionManager.SaveOptions();

            // The sessions' update threads would keep the process alive.
            foreach (var view in EmbeddedViewManager.SessionViews)
            {
                view.Close();
            }

            Gtk.Application.Quit();
            return true;
        }

        /// <summary>
        /// Opens the preferences over the current window; they are saved when it closes with OK.
        /// </summary>
        public static void ShowOptions()
        {
            var window = new Client.Windows.PreferencesWindow { TransientFor = UIManager.GetCurrentModalWindow() };
            window.Show();
        }

        /// <summary>
        /// Shows the application log, newest lines in view, with the means to copy, open or clear
        /// the file.
        /// </summary>
        public static void ViewLog()
        {
            var fileName = FileService.LogFileName;
            var text = string.Empty;
            try
            {
                text = System.IO.File.Exists(fileName) ? System.IO.File.ReadAllText(fileName) : string.Empty;
            }
            catch (System.IO.IOException ex)
            {
                UIService.ShowErrorMessage(ex.Message);
                return;
            }

            var window = new Client.Windows.ViewLogWindow(text, fileName, true, true);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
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

        /// <summary>
        /// The data sources: add, edit, delete and switch.
        /// </summary>
        public static void ShowDataSources()
        {
            var window = new Client.Windows.DataSourcesWindow();
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The system settings of the current data source; the entries are read again once they
        /// are saved.
        /// </summary>
        public static void ShowDataSourceSettings()
        {
            var dataSource = DataSourceService.DataSource;
            if (dataSource == null)
            {
                return;
            }

            var window = new Client.Windows.DataSourceSettingsWindow(dataSource);
            try
            {
                if ((ResponseType)window.Run() == ResponseType.Ok)
                {
                    RefreshConnections();
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The window's actions that menu items name by action-name (rdm.Name).
        /// </summary>
        public static void AddWindowActions(Widget window)
        {
            var hub = new GLib.SimpleAction("ExportSelectionToHub", null);
            hub.Activated += (sender, args) => ExportConnectionsToHub(((IMainForm)UIManager.FrmMain)?.TreeSource?.CurrentConnectionsWithGroups);
            var group = new GLib.SimpleActionGroup();
            group.AddAction(hub);
            window.InsertActionGroup("rdm", group);
        }

        /// <summary>
        /// Adds the entries to a vault of a hub of the user's account, asking for the hub, its
        /// master key and the vault; then tells which entries the hub did not take.
        /// </summary>
        public static void ExportConnectionsToHub(Connection[] connections)
        {
            if (connections == null || connections.Length == 0)
            {
                return;
            }

            var title = BusinessResources.CredentialResolverConnectionType_DaldevelHub;
            var hubs = DaldevelHubManager.Login(DaldevelHubImporterManager.HubClientImporter) ? DaldevelHubImporterManager.GetPasswordHubUrls() : null;
            if (hubs == null || hubs.Length == 0)
            {
                UIService.ShowErrorMessage(MsgResources.NoHubCouldBeReachedWithYourAccount);
                return;
            }

            var index = UIService.ShowSelectListItem(title, hubs.Select(h => h.Name).ToArray());
            var masterKey = index < 0 ? null : UIService.ShowAskMasterKey();
            var vaults = string.IsNullOrEmpty(masterKey) || !DaldevelHubImporterManager.Connect(hubs[index].Url, masterKey) ? null : DaldevelHubImporterManager.GetVaults();
            index = vaults == null ? -1 : UIService.ShowSelectListItem(title, vaults.Select(v => v.Name).ToArray());
            if (index >= 0)
            {
                var failed = DaldevelHubImporterManager.ImportConnections(vaults[index].ID, connections, true);
                UIService.ShowMessage(failed.Count == 0 ? MsgResources.TheEntriesWereAddedToTheHub : string.Format(MsgResources.TheseEntriesWereNotAddedToTheHubX, string.Join(", ", failed.Select(c => c.Name).Distinct())));
            }
        }

        /// <summary>
        /// Writes the entries to an XML export file the user picks (the form an XML data source
        /// reads), or with html to an HTML page; nothing happens when there are none or the user
        /// cancels.
        /// </summary>
        public static void ExportConnections(Connection[] connections, bool html = false)
        {
            if (connections == null || connections.Length == 0)
            {
                return;
            }

            var fileName = AskFileName(FileChooserAction.Save, html);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            try
            {
                if (html)
                {
                    ImportExportService.ExportConnectionToHtmlFile(fileName, connections);
                }
                else
                {
                    ImportExportService.ExportToRDMFile(fileName, connections);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowErrorMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Adds the entries of an XML export file the user picks to the current data source, under
        /// the selected folder, and reads the entries again.
        /// </summary>
        public static void ImportConnectionsFromXml(IConnectionSource source)
        {
            if (!ConnectionService.IsReady)
            {
                return;
            }

            var fileName = AskFileName(FileChooserAction.Open);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            try
            {
                ImportExportService.ImportFromRDMFile(source?.CurrentGroup, fileName);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowErrorMessage(ex.Message, false);
            }

            RefreshConnections();
        }

        /// <summary>
        /// The XML (or HTML) file to save to or open, asked with a file chooser; null when
        /// cancelled.
        /// </summary>
        private static string AskFileName(FileChooserAction action, bool html = false)
        {
            var accept = action == FileChooserAction.Save ? UIResources.lblSave : UIResources.lblOpen;
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), action, UIResources.lblCancel, ResponseType.Cancel, accept, ResponseType.Accept)
            {
                DoOverwriteConfirmation = true
            };
            try
            {
                var filter = new FileFilter { Name = html ? "HTML" : "XML" };
                filter.AddPattern(html ? "*.html" : "*.xml");
                dialog.AddFilter(filter);
                if (action == FileChooserAction.Save)
                {
                    dialog.CurrentName = html ? "Connections.html" : "Connections.xml";
                }

                return (ResponseType)dialog.Run() == ResponseType.Accept ? dialog.Filename : null;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Asks one criterion (a field, then the text it holds, or for a date field the date since
        /// when) and lets the user pick one of the entries found; null when none is picked, after
        /// saying so when none matches.
        /// </summary>
        public static Connection AdvancedSearch()
        {
            var descriptors = AdvancedSearchManager.Descriptors;
            var index = UIService.ShowSelectListItem(UIResources.mnuAdvancedSearch, descriptors.Select(d => d.SearchItemType.ToString()).ToArray());
            var value = index < 0 ? null : AskText(UIResources.mnuAdvancedSearch, descriptors[index].SearchItemType.ToString());
            if (value == null)
            {
                return null;
            }

            var data = new SearchItemData { SearchItemType = descriptors[index].SearchItemType, Value = value, EndDate = DateTime.MaxValue };
            data.BeginDate = DateTime.TryParse(value, out var since) ? since : DateTime.MinValue;
            var found = AdvancedSearchManager.Search(new SearchItemParameters { Data = { data } });
            if (found.Length == 0)
            {
                UIService.ShowMessage(MsgResources.NoEntryMatchesTheSearch);
                return null;
            }

            index = UIService.ShowSelectListItem(UIResources.mnuAdvancedSearch, found.Select(c => c.NameFormatted).ToArray());
            return index < 0 ? null : found[index];
        }

        /// <summary>
        /// The entry's attachments, after an item that adds one; a picked attachment is opened or
        /// deleted, as the user answers, until the list is closed.
        /// </summary>
        public static void ShowAttachments(Connection connection)
        {
            while (connection != null)
            {
                var attachments = AttachmentManager.GetAttachments(connection);
                var index = UIService.ShowSelectListItem(UIResources.lblAttachments, new[] { UIResources.lblAddAttachment }.Concat(attachments.Select(a => a.Title)).ToArray());
                if (index < 0)
                {
                    return;
                }

                if (index == 0)
                {
                    if (AttachmentManager.CanAddEditDelete(connection))
                    {
                        AttachmentManager.AddAttachment(connection);
                    }

                    continue;
                }

                var item = attachments[index - 1];
                var answer = UIService.ShowYesNoCancelMessage(null, item.Title, UIResources.lblOpen, UIResources.lblDelete);
                if (answer == System.Windows.Forms.DialogResult.Yes)
                {
                    // Opened with xdg-open: Mono cannot shell-execute a document (SaveToFile's open).
                    var fileName = System.IO.Path.Combine(FileService.TempDirectory, System.IO.Path.GetFileName(item.Filename));
                    AttachmentManager.SaveToFile(item, fileName, false);
                    TrackingManager.OpenUrl(fileName);
                }
                else if (answer == System.Windows.Forms.DialogResult.No && AttachmentManager.CanAddEditDelete(connection))
                {
                    ConnectionService.DataSource.Attachment.DeleteAttachment(item);
                }
            }
        }

        /// <summary>
        /// A line of text asked under the title; null when cancelled.
        /// </summary>
        private static string AskText(string title, string label)
        {
            using (var dialog = new Dialog(title, UIManager.GetCurrentModalWindow(), DialogFlags.Modal, UIResources.lblCancel, ResponseType.Cancel, "_OK", ResponseType.Ok))
            {
                var entry = new Entry { ActivatesDefault = true };
                dialog.ContentArea.PackStart(new Label(label), false, false, 6);
                dialog.ContentArea.PackStart(entry, false, false, 6);
                dialog.DefaultResponse = ResponseType.Ok;
                dialog.ShowAll();
                var text = (ResponseType)dialog.Run() == ResponseType.Ok ? entry.Text : null;
                dialog.Destroy();
                return text;
            }
        }

        /// <summary>
        /// Opens the registration window over the program; what it accepts is kept in the options.
        /// </summary>
        public static void ShowRegistration()
        {
            var window = new Client.Windows.RegistrationFreeOptionWindow();
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }

            OptionManager.SaveOptions();
        }

        /// <summary>
        /// Shows the information of the online account, signing it in first when none is; an
        /// error when the online service gives none. A cancelled sign-in signs the account out.
        /// </summary>
        public static void ShowMyAccountInfo()
        {
            if (!RDMOManager.IsLogged && !RDMOManager.Login(false, false))
            {
                return;
            }

            try
            {
                var info = (RDMOManager.WebProxy as RDMOProxy.RDMOWebApiClient)?.GetAccountInfo();
                if (info != null)
                {
                    UIService.ShowMessage(string.Format(MsgResources.OnlineAccountXNameYZEmailUCompanyV, info.UserName, info.FirstName, info.LastName, info.Email, info.CompanyName));
                    return;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                if (RDMOManager.WebProxy?.UserCanceled == true)
                {
                    RDMOManager.Logout(false);
                    return;
                }
            }

            UIService.ShowErrorMessage(MsgResources.NoInformationOnYourAccountCameFromTheOnlineService);
        }

        /// <summary>
        /// Runs the batch action on each of the entries it applies to, as one batch of changes
        /// of the data source, then lets it tell how it went.
        /// </summary>
        public static void RunBatchAction(BaseBatchAction action, Connection[] connections)
        {
            var parameter = action.Setup(connections);
            var results = new BatchActionResults();
            ConnectionService.DataSource.BeginBatch();
            try
            {
                results.AddRange(connections.Where(c => action.CanExecute(c, parameter)).Select(c => action.Execute(c, parameter)));
            }
            finally
            {
                ConnectionService.DataSource.EndBatch();
            }

            action.Commit(results);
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
